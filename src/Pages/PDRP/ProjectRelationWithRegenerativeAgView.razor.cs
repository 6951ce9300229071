/*
 * Backs a Blazor component that lets a user approve the regenerative-agriculture relation section
 * of a design review plan. Whenever parameters change, it rebuilds a form model from the plan's
 * section and validates it. Approval is enabled only when that validation passes, the section is
 * "pending" and the role is not "reviewer". Approving marks the section approved in place and
 * sends it through MediatR as an EditPdrpRequestCommand. It then shows a toast with the outcome
 * and asks the page to refresh.
 */
using Zaldetor.CosmosDB.Extensions;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.PDRP.Model;
using BrideNex.Commons.Client.Services;
using BrideNex.Shared.Responses.Base;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;
using Zaldetor.Model.Projects.PDRP;
using Zaldetor.Model.Projects;

namespace BrideNex.Program.Manager.Client.Pages.PDRP;

public partial class ProjectRelationWithRegenerativeAgView
{
    [Inject] IJSRuntime JsRuntime { get; set; }
    private ProjectRelationWithRegenerativeAgFormModel.ProjectRelationWithRegenerativeAgFluentValidator
        projectRelationWithRegenerativeAgFluentValidator = new();
    private ProjectRelationWithRegenerativeAgFormModel projectRelationWithRegenerativeAg = new();
    [Parameter] public ProjectDesignReviewPlan ProjectDesignReviewPlan { get; set; } = new();
    [Parameter] public Project Project { get; set; } = new();
    [Parameter] public string PmRole { get; set; } = string.Empty;
    [Inject] private ISnackbar Toaster { get; set; }
    [Inject] IMediator Mediatr { get; set; }
    [Inject] IRefreshRequestService RefreshPage { get; set; }
    private bool canApprove = false;

    protected override async Task OnParametersSetAsync()
    {
        // Rebuilt on every parameter change so that the form model and the validation below
        // reflect the section most recently passed in by the parent.
        projectRelationWithRegenerativeAg =
            new ProjectRelationWithRegenerativeAgFormModel(ProjectDesignReviewPlan.RelationWithRegenerativeAg);

        var validationResult = await projectRelationWithRegenerativeAgFluentValidator.ValidateAsync(projectRelationWithRegenerativeAg);
        // All three conditions must hold. For example, a valid section whose status is already
        // "approved" leaves canApprove false, and so does a pending section viewed with PmRole
        // "reviewer".
        canApprove = validationResult.IsValid
                     && ProjectDesignReviewPlan.RelationWithRegenerativeAg.Status == "pending"
                     && PmRole != "reviewer";
    }

    private async Task OnApprove()
    {
        await JsRuntime.InvokeVoidAsync("ScrollToTop");
        // Status and UpdatedAt are written onto the parameter object before the request is sent,
        // so the local copy reads approved even if the send fails.
        ProjectDesignReviewPlan.RelationWithRegenerativeAg.Status = "approved";
        ProjectDesignReviewPlan.RelationWithRegenerativeAg.UpdatedAt = DateTime.UtcNow.ToUnixTimestamp();

        try
        {
            var result = await Mediatr.Send(new EditPdrpRequestCommand()
            {
                Id = ProjectDesignReviewPlan.Id,
                PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                Data = new KeyValuePair<string, object>(
                    "ProjectRelationWithRegenerativeAg",
                    ProjectDesignReviewPlan.RelationWithRegenerativeAg
                ),
                Section = "relationWithRegenerativeAg"
            });

            // A response that reports failure is turned into an exception, so it follows the same
            // catch path and error toast as a thrown error.
            if (!result.Data.IsSuccess)
            {
                throw new Exception("The server was unable to process this request. Please, try later.");
            }

            Toaster.Add("The section was approved.", Severity.Success);
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            Toaster.Add("The server was unable to process this request. Please, try later.", Severity.Error);
        }

        // Sits outside the try, so a refresh is requested after both success and failure.
        RefreshPage.CallRequestRefresh();
    }
}
