/*
 * Shows the investment analysis section of a design review plan read-only and lets a non-reviewer
 * approve it. OnParametersSetAsync rebuilds the form model from the plan and runs the fluent
 * validator over the whole model. It allows approval only for a valid section whose status is
 * "pending". BuildRenderTree renders the form with its inputs disabled, then either the Approve
 * button or an approval status box. OnApprove marks the section approved with a timestamp, sends
 * it as one edit command, reports the outcome in a toast and requests a page refresh either way.
 */
using Zaldetor.CosmosDB.Extensions;
using Zaldetor.Model.Projects;
using Zaldetor.Model.Projects.PDRP;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.InfoBoxes;
using BrideNex.Commons.Client.Forms.Projects.PDRP;
using BrideNex.Commons.Client.Forms.Projects.PDRP.Model;
using BrideNex.Commons.Client.Input;
using BrideNex.Commons.Client.Services;
using BrideNex.Commons.Client.Shared.Misc;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;

namespace BrideNex.Program.Manager.Client.Pages.PDRP;

public class ProjectInvestmentAnalysisView : ComponentBase
{
    [Inject] private IJSRuntime JsRuntime { get; set; } = null!;

    [Inject] private ISnackbar Toaster { get; set; } = null!;

    [Inject] private IMediator Mediatr { get; set; } = null!;

    [Inject] private IRefreshRequestService RefreshPage { get; set; } = null!;

    /// <summary>
    /// Both parameters default to new instances, so the component holds an object before the parent
    /// supplies one.
    /// </summary>
    [Parameter] public ProjectDesignReviewPlan ProjectDesignReviewPlan { get; set; } = new();

    [Parameter] public Project Project { get; set; } = new();

    [Parameter] public string PmRole { get; set; } = string.Empty;

    private ProjectInvestmentAnalysisFormModel.ProjectInvestmentAnalysisFluentValidator projectInvestmentAnalysisFluentValidator = new();
    private ProjectInvestmentAnalysisFormModel projectInvestmentAnalysis = new();
    /// <summary>
    /// Set only in OnParametersSetAsync and read by BuildRenderTree to choose between the button
    /// and the status box.
    /// </summary>
    private bool canApprove = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals per call site so Blazor's diff can match frames
        // across renders.
        builder.OpenComponent<MudItem>(0);
        builder.AddAttribute(1, "lg", 12);
        builder.AddAttribute(2, "Class", "updatedate-tr-sticky mb-5");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(itemBuilder =>
        {
            itemBuilder.OpenComponent<LastUpdatedTime>(4);
            itemBuilder.AddAttribute(5, "UpdatedAt", ProjectDesignReviewPlan.InvestmentAnalysis.UpdatedAt);
            itemBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<PMSectionStatusInfoBox>(7);
        builder.AddAttribute(8, "Status", ProjectDesignReviewPlan.InvestmentAnalysis.Status);
        builder.CloseComponent();

        builder.OpenComponent<MudForm>(10);
        builder.AddAttribute(11, "Model", projectInvestmentAnalysis);
        builder.AddAttribute(12, "Validation",
            (Func<object, string, Task<IEnumerable<string>>>)projectInvestmentAnalysisFluentValidator.ValidateValue);
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(formBuilder =>
        {
            formBuilder.OpenComponent<ProjectInvestmentAnalysisForm>(14);
            formBuilder.AddAttribute(15, "ProjectInvestmentAnalysisInput", projectInvestmentAnalysis);
            // Inputs are always disabled, so this view never edits section content; it only
            // changes the status.
            formBuilder.AddAttribute(16, "IsEditable", false);
            formBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        // The wrapper div is always rendered; only its content depends on canApprove.
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "mt-10");
        if (canApprove)
        {
            builder.OpenComponent<LoadingButton>(20);
            builder.AddAttribute(21, "ButtonType", ButtonType.Button);
            builder.AddAttribute(22, "Variant", Variant.Filled);
            builder.AddAttribute(23, "Color", Color.Primary);
            builder.AddAttribute(24, "OnClick", EventCallback.Factory.Create<string>(this, OnApprove));
            builder.AddAttribute(25, "Text", "Approve");
            builder.AddAttribute(26, "LoadingText", "Approving");
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<PMApproveSectionStatusInfoBox>(27);
            builder.AddAttribute(28, "Status", ProjectDesignReviewPlan.InvestmentAnalysis.Status);
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        projectInvestmentAnalysis = new ProjectInvestmentAnalysisFormModel(ProjectDesignReviewPlan.InvestmentAnalysis);
        // The whole model is validated up front, so a pending section with an invalid field keeps
        // the Approve button hidden.
        var validationResult = await projectInvestmentAnalysisFluentValidator.ValidateAsync(projectInvestmentAnalysis);

        // For example, a valid section in status "pending" with PmRole "editor" can be approved;
        // status "approved" or PmRole "reviewer" shows the status box instead.
        canApprove = validationResult.IsValid && ProjectDesignReviewPlan.InvestmentAnalysis.Status == "pending" && PmRole != "reviewer";
    }

    private async Task OnApprove()
    {
        await JsRuntime.InvokeVoidAsync("ScrollToTop");

        // The in-memory plan is updated before the request, and the updated section object is the
        // payload sent.
        ProjectDesignReviewPlan.InvestmentAnalysis.Status = "approved";
        ProjectDesignReviewPlan.InvestmentAnalysis.UpdatedAt = DateTime.UtcNow.ToUnixTimestamp();
        try
        {
            var response = await Mediatr.Send(new EditPdrpRequestCommand
            {
                Id = ProjectDesignReviewPlan.Id,
                PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                Data = new KeyValuePair<string, object>("ProjectInvestmentAnalysis",
                    ProjectDesignReviewPlan.InvestmentAnalysis),
                Section = "investmentAnalysis"
            });
            // A non-success response is turned into an exception so it ends in the same error
            // toast as a thrown request.
            if (!response.Data.IsSuccess)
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

        // The refresh is requested after both success and failure.
        RefreshPage.CallRequestRefresh();
    }
}
