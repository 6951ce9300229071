/*
 * Backs a Blazor component for editing and saving the risk-assessment section of a design review
 * plan, building on BasePDRPChangeRecord for change records. On each parameter change it rebuilds
 * the form model from the stored section and decides whether the form is editable. Saving first
 * validates the MudForm, then computes a change history against the stored section before
 * overwriting it. It then bumps the minor version, stores the section marked "approved", and sends
 * two edit commands concurrently. A change record is created only when both commands succeed, and
 * a page refresh is requested afterwards in every case where validation passed.
 */
using Zaldetor.CosmosDB.Extensions;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.PDRP.Model;
using BrideNex.Commons.Client.Services;
using BrideNex.Commons.Client.Shared.Projects;
using BrideNex.Shared.Responses.Base;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;


namespace BrideNex.Program.Manager.Client.Pages.PDRP;

public partial class ProjectRiskAssessmentView:BasePDRPChangeRecord
{
    [Inject] IJSRuntime JsRuntime { get; set; }
    private MudForm formApplicant = new MudForm();
    private ProjectRiskAssessmentFormModel.ProjectRiskAssessmentFluentValidator projectRiskAssessmentFluentValidator = new();
    private ProjectRiskAssessmentFormModel projectRiskAssessment = new();
    [Parameter]
    public string PmRole { get; set; } = string.Empty;
    [Inject]
    private ISnackbar Toaster { get; set; }
    bool isEditable;
    bool canSave;
    [Inject] IRefreshRequestService RefreshPage { get; set; }

    protected override void OnParametersSet()
    {
        projectRiskAssessment =
            new ProjectRiskAssessmentFormModel(ProjectDesignReviewPlan.RiskAssessment);

        // Editability depends on the whole plan's Status, not on the risk-assessment section's own
        // status, and is denied to the "reviewer" role.
        isEditable = ProjectDesignReviewPlan.Status != "approved" && PmRole != "reviewer";
        
        canSave = isEditable;
    }

    async Task OnSave()
    {
        // The form is validated first because IsValid reflects the last validation run.
        await formApplicant.Validate();

        if (formApplicant.IsValid)
        {
            // Locks the form while the save is in flight.
            isEditable = false;
            
            await JsRuntime.InvokeVoidAsync("ScrollToTop");

            // Must run before the stored section is replaced below, because it compares the edited
            // model against the current RiskAssessment.
            var properties = ProjectRiskAssessmentFormModel.GetChangerHistory(
                "RiskAssessment",
                projectRiskAssessment,
                ProjectDesignReviewPlan.RiskAssessment);

            // Incremented locally before sending; for example, MinorVersion 3 becomes 4, and 4 is
            // the value sent in the second command. It is not reverted if the requests fail.
            ProjectDesignReviewPlan.MinorVersion += 1;
            ProjectDesignReviewPlan.RiskAssessment = projectRiskAssessment.ToDbEntity();
            ProjectDesignReviewPlan.RiskAssessment.Status = "approved";
            ProjectDesignReviewPlan.RiskAssessment.UpdatedAt = DateTime.UtcNow.ToUnixTimestamp();
            
            try
            {
                // Both sends are started before anything is awaited, so the section update and the
                // version update run concurrently.
                List<Task<DataCommandClientResponse<ApiResponseDto>>> tasks = new();
                tasks.Add(Mediatr.Send(new EditPdrpRequestCommand()
                {
                    Id = ProjectDesignReviewPlan.Id,
                    PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                    Data = new KeyValuePair<string, object>(
                        "ProjectRiskAssessment",
                        ProjectDesignReviewPlan.RiskAssessment
                    ),
                    Section = "riskAssessment"
                }));

                tasks.Add(Mediatr.Send(new EditPdrpRequestCommand()
                {
                    Id = ProjectDesignReviewPlan.Id,
                    PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                    Data = new KeyValuePair<string, object>(
                        "int",
                        ProjectDesignReviewPlan.MinorVersion
                    ),
                    Section = "minorVersion"
                }));

                await Task.WhenAll(tasks);
                // After WhenAll completes, reading Result does not block. If either response
                // reports failure, the code jumps to the catch block.
                if (tasks.Any(x => !x.Result.Data.IsSuccess))
                {
                    throw new Exception("We were unable to process your submission. Please, try later.");
                }

                // Reached only when both commands succeed, so a failed save records no change
                // history.
                CreatePDRPChangeRecord(properties, "Project Risk Assessment", true);

                Toaster.Add("Your changes were submitted.", Severity.Success);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                Toaster.Add("We were unable to process your submission. Please, try later.", Severity.Error);
            }
            // Editability is recomputed here from the plan status alone.
            isEditable = ProjectDesignReviewPlan.Status != "approved";

            // Runs after both success and failure once validation has passed, so the parent can
            // reload the plan.
            RefreshPage.CallRequestRefresh();
        }
    }
}
