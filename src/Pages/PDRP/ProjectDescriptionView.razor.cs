/*
 * Loads the plan's project-description section into a form model and decides, from validation,
 * section status, plan status and role, whether it can be approved or edited. On save it raises
 * the plan's minor version, marks the section approved and sends both edits at once, then copies
 * the approved description onto the project record. Before each step that changes server state, it
 * records what it needs to undo in a list of keyed entries. If any step fails, the catch block
 * walks that list, re-sends the earlier values and shows an error. It ends by recomputing
 * editability and requesting a page refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zaldetor.CosmosDB.Extensions;
using Zaldetor.Model.Projects;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.PIN.Model;
using BrideNex.Commons.Client.Services;
using BrideNex.Shared.Responses;
using BrideNex.Shared.Responses.Base;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using Newtonsoft.Json;

namespace BrideNex.Program.Manager.Client.Pages.PDRP;

public partial class ProjectDescriptionView
{
    /// <summary>
    /// True only when the rebuilt model passes the fluent validator and the section is still
    /// "pending".
    /// </summary>
    private bool canApprove;
    /// <summary>
    /// Set false when the plan is "approved" or the role is "reviewer", and cleared while a save is
    /// in flight.
    /// </summary>
    private bool isEditable;
    /// <summary>
    /// Copies isEditable only when parameters are set; OnSave never updates it.
    /// </summary>
    private bool canSave;

    [Inject] private IJSRuntime JsRuntime { get; set; }
    [Inject] private ISnackbar Toaster { get; set; }
    [Inject] private IRefreshRequestService RefreshPage { get; set; }

    private MudForm formApplicant = new MudForm();

    [Parameter] public string PmRole { get; set; } = string.Empty;

    private ProjectDescriptionFormModel.ProjectDescriptionFluentValidator projectDescriptionFluentValidator =
        new ProjectDescriptionFormModel.ProjectDescriptionFluentValidator();

    private ProjectDescriptionFormModel projectDescription = new ProjectDescriptionFormModel();

    protected override async Task OnParametersSetAsync()
    {
        // The model is rebuilt on every parameter change, so unsaved edits are replaced whenever
        // the parent passes new parameters.
        projectDescription = new ProjectDescriptionFormModel(ProjectDesignReviewPlan.ProjectDescription);
        var validationResult = await projectDescriptionFluentValidator.ValidateAsync(projectDescription);
        canApprove = validationResult.IsValid && ProjectDesignReviewPlan.ProjectDescription.Status == "pending";
        isEditable = ProjectDesignReviewPlan.Status != "approved" && PmRole != "reviewer";
        canSave = isEditable;
    }

    private async Task OnSave()
    {
        var transactions = new List<KeyValuePair<string, object>>();
        // The MudForm must be validated before its IsValid is read. Both it and the fluent
        // validator must pass, or the save does nothing.
        await formApplicant.Validate();
        if (projectDescriptionFluentValidator.Validate(projectDescription).IsValid && formApplicant.IsValid)
        {
            // Locks the form before any network call, so a second save cannot start while this one
            // runs.
            isEditable = false;
            await JsRuntime.InvokeVoidAsync("ScrollToTop");
            // Recorded before the plan edits are sent, so a failure in any later step puts the
            // section's status and the minor version back.
            transactions.Add(new KeyValuePair<string, object>("ProjectDesignReviewPlanContainer.EditAsync", ProjectDesignReviewPlan.ProjectDescription.Status));
            // For example, a minor version of 3 becomes 4 here and goes back to 3 in the catch
            // block if a later step fails.
            ProjectDesignReviewPlan.MinorVersion += 1;
            ProjectDesignReviewPlan.ProjectDescription = projectDescription.ToDbEntity();
            ProjectDesignReviewPlan.ProjectDescription.Status = "approved";
            ProjectDesignReviewPlan.ProjectDescription.UpdatedAt = DateTime.UtcNow.ToUnixTimestamp();
            try
            {
                var tasks = new List<Task<DataCommandClientResponse<ApiResponseDto>>>
                {
                    Mediatr.Send(new EditPdrpRequestCommand
                    {
                        Id = ProjectDesignReviewPlan.Id,
                        PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                        Data = new KeyValuePair<string, object>("ProjectDescription", ProjectDesignReviewPlan.ProjectDescription),
                        Section = "projectDescription"
                    }),
                    Mediatr.Send(new EditPdrpRequestCommand
                    {
                        Id = ProjectDesignReviewPlan.Id,
                        PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                        Data = new KeyValuePair<string, object>("int", ProjectDesignReviewPlan.MinorVersion),
                        Section = "minorVersion"
                    })
                };
                // If either send throws, WhenAll rethrows and control goes to the catch block. A
                // response that reports failure is turned into an exception just below, so both
                // cases roll back.
                await Task.WhenAll(tasks);
                if (tasks.Any(x => !x.Result.Data.IsSuccess))
                {
                    throw new Exception("We were unable to process your submission. Please, try later.");
                }

                var projectResponse = await Mediatr.Send(new GetProjectRequestCommand
                {
                    ProjectId = ProjectDesignReviewPlan.ProjectId,
                    ProjectOwnerId = ProjectDesignReviewPlan.ProjectOwnerId
                });
                if (!projectResponse.Data.IsSuccess)
                {
                    throw new Exception("The server was unable to process this request. Please, try later.");
                }

                Project project = projectResponse.Data.Project;
                // A copy as fetched is stored under the key the catch block matches, so a later
                // failure re-sends the project with its old description.
                transactions.Add(new KeyValuePair<string, object>("ProjectContainer.EditProjectAsync", JsonConvert.DeserializeObject<Project>(JsonConvert.SerializeObject(project))));
                project.Description = ProjectDesignReviewPlan.ProjectDescription.Description;
                var editResponse = await Mediatr.Send(new EditProjectRequestCommand { Project = project });
                if (!editResponse.Data.IsSuccess)
                {
                    throw new Exception("The server was unable to process this request. Please, try later.");
                }

                Toaster.Add("The section was approved.", Severity.Success);
            }
            catch (Exception exception)
            {
                // Entries are undone in the order they were added: first the plan section and
                // version, then the project, which is present only if the fetch succeeded.
                foreach (var transaction in transactions)
                {
                    if (transaction.Key == "ProjectDesignReviewPlanContainer.EditAsync")
                    {
                        // Only the status and the version are put back. The section content from
                        // ToDbEntity is re-sent as it stands.
                        ProjectDesignReviewPlan.ProjectDescription.Status = transaction.Value.ToString() ?? string.Empty;
                        ProjectDesignReviewPlan.MinorVersion -= 1;
                        await Mediatr.Send(new EditPdrpRequestCommand
                        {
                            Id = ProjectDesignReviewPlan.Id,
                            PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                            Data = new KeyValuePair<string, object>("ProjectDescription", ProjectDesignReviewPlan.ProjectDescription),
                            Section = "projectDescription"
                        });
                        await Mediatr.Send(new EditPdrpRequestCommand
                        {
                            Id = ProjectDesignReviewPlan.Id,
                            PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                            Data = new KeyValuePair<string, object>("int", ProjectDesignReviewPlan.MinorVersion),
                            Section = "minorVersion"
                        });
                    }
                    else if (transaction.Key == "ProjectContainer.EditProjectAsync")
                    {
                        await Mediatr.Send(new EditProjectRequestCommand
                        {
                            Project = transaction.Value as Project ?? new Project()
                        });
                    }
                }

                Console.WriteLine(exception);
                Toaster.Add("The server was unable to process this request. Please, try later.", Severity.Error);
            }

            // Unlike OnParametersSetAsync, this ignores PmRole and checks only the plan's status.
            isEditable = ProjectDesignReviewPlan.Status != "approved";
            RefreshPage.CallRequestRefresh();
        }
    }
}
