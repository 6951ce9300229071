/*
 * Backs the project description section of a project interest note. When parameters change, it
 * rebuilds a form model from the note and decides from the role whether the form is editable. On
 * save, it validates, marks the section approved, writes it back, and copies its description onto
 * the project. Saving sends up to three MediatR commands in order: edit the note section, fetch
 * the project, then edit the project. After each step it records undo data in a list, which the
 * catch block replays to restore the earlier section status and the project as fetched. The page
 * is asked to refresh after every save attempt that passes validation.
 */
using System.Threading.Tasks;
using Zaldetor.Model.Projects;
using Zaldetor.Model.Projects.PIN;
using BrideNex.Commons.Client.Forms.Projects.PIN.Model;
using BrideNex.Commons.Client.Services;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using Newtonsoft.Json;
using System;
using BrideNex.Commons.Client.Commands;
using BrideNex.Shared.Responses;
using BrideNex.Shared.Responses.Base;
using System.Collections.Generic;
using Console = System.Console;
using Zaldetor.CosmosDB.Extensions;

namespace BrideNex.Program.Manager.Client.Pages.PIN;

public partial class ProjectDescriptionView
{
    [Inject] private IJSRuntime JsRuntime { get; set; } = default!;
    [Inject] private ISnackbar Toaster { get; set; } = default!;
    [Inject] private IMediator Mediatr { get; set; } = default!;
    [Inject] private IRefreshRequestService RefreshPage { get; set; } = default!;

    [Parameter] public ProjectInterestNote ProjectInterestNote { get; set; } = new();
    [Parameter] public Project Project { get; set; } = new();
    [Parameter] public string PmRole { get; set; } = string.Empty;
        
    private MudForm formApplicant = new();
    private bool isEditable;
    private bool canSave;

    private ProjectDescriptionFormModel.ProjectDescriptionFluentValidator projectDescriptionFluentValidator = new();
    private ProjectDescriptionFormModel projectDescription = new();

    protected override async Task OnParametersSetAsync()
    {
        // Rebuilt on every parameter set, so any unsaved edits in the form are replaced by the
        // note's current section.
        projectDescription = new ProjectDescriptionFormModel(ProjectInterestNote.ProjectDescription);
        await projectDescriptionFluentValidator.ValidateAsync(projectDescription);
            
        // Only the exact role string "reviewer" makes the form read-only; any other value,
        // including the empty default, allows editing.
        isEditable = PmRole != "reviewer";
        canSave = isEditable;
    }

    private async Task OnSave()
    {
        var transactions = new List<KeyValuePair<string, object>>();
            
        await formApplicant.Validate();

        // Both the MudBlazor form's field rules and the fluent validator must pass; if either
        // fails, the method returns before any state changes, so the page is not refreshed.
        if (!projectDescriptionFluentValidator.Validate(projectDescription).IsValid || !formApplicant.IsValid)
        {
            return;
        }

        // Locks the form while the save runs; the end of the method resets it from the note's
        // overall status.
        isEditable = false;
        await JsRuntime.InvokeVoidAsync("ScrollToTop");
            
        var status = ProjectInterestNote.ProjectDescription.Status;
        // The note's section is replaced with the form's entity and stamped approved with the
        // current Unix time before the command is built, so the command carries the approved
        // section.
        ProjectInterestNote.ProjectDescription = projectDescription.ToDbEntity();
        ProjectInterestNote.ProjectDescription.Status = "approved";
        ProjectInterestNote.ProjectDescription.UpdatedAt = DateTime.UtcNow.ToUnixTimestamp();
            
        try
        {
            var resultPdEdit = await Mediatr.Send(new EditPinRequestCommand
            {
                Id = ProjectInterestNote.Id,
                PartitionId = ProjectInterestNote.ProjectId,
                Data = new KeyValuePair<string, object>("ProjectDescription", ProjectInterestNote.ProjectDescription),
                Section = "projectDescription",
                IsResetProjectContract = true
            });

            // A failed note edit throws with the server's message; no undo entries exist yet, so
            // the catch block sends no commands.
            if(!resultPdEdit.Data.IsSuccess)
            {
                throw new System.Exception(resultPdEdit.Data.Message);
            }

            // The section's earlier status, for the catch block to write back if a later step fails.
            transactions.Add(new KeyValuePair<string, object>("ProjectOnboardingContainer.EditAsync", status));

            var resultGetProject = await Mediatr.Send(new GetProjectRequestCommand
            {
                ProjectId = ProjectInterestNote.ProjectId,
                ProjectOwnerId = ProjectInterestNote.ProjectOwnerId
            });

            if(!resultGetProject.Data.IsSuccess)
            {
                throw new System.Exception("We were unable to process your submission. Please, try later.");
            }

            var project = resultGetProject.Data.Project;
            // A copy of the project as fetched is recorded before the edit is sent, so the catch
            // block can resend the unedited project if a later step fails.
            transactions.Add(new KeyValuePair<string, object>("ProjectContainer.EditProjectAsync", JsonConvert.DeserializeObject<Project>(JsonConvert.SerializeObject(project))));
            // Only the description is copied onto the fetched project; every other field is sent
            // back as fetched.
            project.Description = ProjectInterestNote.ProjectDescription.Description;

            var resultProjectEdit = await Mediatr.Send(new EditProjectRequestCommand { Project = project });

            if (!resultProjectEdit.Data.IsSuccess)
            {
                throw new System.Exception("We were unable to process your submission. Please, try later.");
            }

            Toaster.Add("The section was approved.", Severity.Success);
        }
        catch (Exception exception)
        {
            // Entries are replayed in the order they were recorded: a failure at the project fetch
            // leaves only the status entry, while a failure at the project edit replays both.
            foreach (var transaction in transactions)
            {
                if(transaction.Key == "ProjectOnboardingContainer.EditAsync")
                {
                    // Only the status is reverted; the section content sent back is still the
                    // form's version.
                    ProjectInterestNote.ProjectDescription.Status = transaction.Value.ToString() ?? string.Empty;

                    // Unlike the first edit, this one leaves IsResetProjectContract unset.
                    await Mediatr.Send(new EditPinRequestCommand
                    {
                        Id = ProjectInterestNote.Id,
                        PartitionId = ProjectInterestNote.ProjectId,
                        Data = new KeyValuePair<string, object>("ProjectDescription", ProjectInterestNote.ProjectDescription),
                        Section = "projectDescription"
                    });

                    continue;
                }

                if(transaction.Key == "ProjectContainer.EditProjectAsync")
                {
                    // Resends the JSON-cloned copy taken before the description was changed.
                    await Mediatr.Send(new EditProjectRequestCommand { Project = transaction.Value as Project ?? new Project() });
                }

            }

            Console.WriteLine(exception);
            Toaster.Add("We were unable to process your submission. Please, try later.", Severity.Error);
        }

        // Editability after saving follows the note's overall status, not the section status set
        // above or the role.
        isEditable = ProjectInterestNote.Status != "approved";
        RefreshPage.CallRequestRefresh();
    }
}
