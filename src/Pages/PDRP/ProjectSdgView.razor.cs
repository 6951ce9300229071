/*
 * Edits and saves the estimated SDG section of a project design review plan. Each time parameters
 * are set, the form model is rebuilt from the plan's stored section, and editing is allowed unless
 * the plan is "approved" or the role is "reviewer". Saving validates the form, builds a change
 * history, replaces the plan's section with the edited data, sends an edit command through the
 * mediator, records the change and shows a toast.
 */
using Zaldetor.CosmosDB.Extensions;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.PIN.Model;
using BrideNex.Commons.Client.Shared.Projects;
using BrideNex.Commons.Client.Services;
using BrideNex.Shared.Responses.Base;
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace BrideNex.Program.Manager.Client.Pages.PDRP;

public partial class ProjectSdgView : BasePDRPChangeRecord
{
    private MudForm formApplicant = new();
    private ProjectSdgFormModel.ProjectSdgFluentValidator projectSdgFluentValidator = new();
    private ProjectSdgFormModel projectEstimatedSdg = new();
    [Inject] private IJSRuntime JsRuntime { get; set; } = default!;
    [Inject] private ISnackbar Toaster { get; set; } = default!;
    [Inject] private IRefreshRequestService RefreshPage { get; set; } = default!;
    [Parameter] public string PmRole { get; set; } = string.Empty;
    private bool isEditable = false;
    private bool canSave = false;
    protected override void OnParametersSet()
    {
        // Rebuilding here drops any unsaved form edits whenever the parent passes parameters
        // again.
        projectEstimatedSdg = new ProjectSdgFormModel(ProjectDesignReviewPlan.ProjectSdg);
        isEditable = ProjectDesignReviewPlan.Status != "approved" && PmRole != "reviewer";
        canSave = isEditable;
    }

    public async Task OnSave()
    {
        await formApplicant.Validate();
        if (formApplicant.IsValid)
        {
            await JsRuntime.InvokeVoidAsync("ScrollToTop");

            // The history must be computed before the next line replaces ProjectSdg, so that it
            // compares the edited values with the previously stored ones rather than with
            // themselves.
            var properties = ProjectSdgFormModel.GetChangerHistory("ProjectSdg", projectEstimatedSdg, ProjectDesignReviewPlan.ProjectSdg);

            ProjectDesignReviewPlan.ProjectSdg = projectEstimatedSdg.ToDbEntity();
            ProjectDesignReviewPlan.ProjectSdg.Status = "approved";
            ProjectDesignReviewPlan.ProjectSdg.UpdatedAt = DateTime.UtcNow.ToUnixTimestamp();

            try
            {
                var response = await Mediatr.Send(new EditPdrpRequestCommand
                {
                    Id = ProjectDesignReviewPlan.Id,
                    PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                    Data = new("ProjectSdg", ProjectDesignReviewPlan.ProjectSdg),
                    Section = "projectSdg"
                });

                // Turning a failed response into an exception sends it to the catch block, which
                // skips the change record and the success toast.
                if (!response.Data.IsSuccess)
                {
                    throw new Exception("The server was unable to process this request. Please, try later.");
                }

                CreatePDRPChangeRecord(properties, "Estimated Project SDGs", true);

                Toaster.Add("Your changes were submitted.", Severity.Success);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                Toaster.Add("We were unable to process your submission. Please, try later.", Severity.Error);
            }

            // Runs after both success and failure, but only when the form passed validation.
            RefreshPage.CallRequestRefresh();
        }
    }
}
