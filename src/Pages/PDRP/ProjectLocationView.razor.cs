/*
 * Renders the project location section of a design review plan as a read-only form, with the time
 * of its last update and a status box, and lets a project manager approve it. OnParametersSetAsync
 * rebuilds the form model from the section. It then uses the validator, the section status and the
 * role to decide whether the approve button or a status info box is shown. Clicking approve marks
 * the section approved on the shared plan object, sends the section through MediatR, reports the
 * result in a toast and requests a page refresh.
 */
using Zaldetor.CosmosDB.Extensions;
using Zaldetor.Model.Projects.PDRP;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.InfoBoxes;
using BrideNex.Commons.Client.Forms.Projects.PIN;
using BrideNex.Commons.Client.Forms.Projects.PIN.Model;
using BrideNex.Commons.Client.Input;
using BrideNex.Commons.Client.Services;
using BrideNex.Commons.Client.Shared.Misc;
using BrideNex.Shared.Responses.Base;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;

namespace BrideNex.Program.Manager.Client.Pages.PDRP;

/// <summary>
/// Project Location View
/// </summary>
public class ProjectLocationView : ComponentBase
{
    [Inject] private IJSRuntime JsRuntime { get; set; }

    [Inject] private ISnackbar Toaster { get; set; }

    [Inject] private IMediator Mediatr { get; set; }

    /// <summary>
    /// Asked for a page refresh after every approval attempt, whether it succeeded or failed.
    /// </summary>
    [Inject] private IRefreshRequestService RefreshPage { get; set; }

    /// <summary>
    /// Client PDRP entity
    /// </summary>
    [Parameter] public ProjectDesignReviewPlan ProjectDesignReviewPlan { get; set; } = new();

    /// <summary>
    /// Project
    /// </summary>
    [Parameter] public Zaldetor.Model.Projects.Project Project { get; set; } = new();

    /// <summary>
    /// pm role
    /// </summary>
    [Parameter] public string PmRole { get; set; } = string.Empty;

    /// <summary>
    /// The one validator serves both the MudForm per-field checks and the whole-model check that
    /// gates approval.
    /// </summary>
    private ProjectLocationFormModel.ProjectLocationFluentValidator projectLocationValidator = new();
    /// <summary>
    /// Replaced on every parameter set, so the form shows a model built from the current section.
    /// </summary>
    private ProjectLocationFormModel projectLocation = new();
    /// <summary>
    /// Computed in OnParametersSetAsync and read in BuildRenderTree to choose between the approve
    /// button and the status info box.
    /// </summary>
    private bool canApprove;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per source position so the renderer can diff frames; the two
        // branches below use distinct numbers, so switching between them is treated as a
        // structural change.
        builder.OpenComponent<MudItem>(0);
        builder.AddAttribute(1, "lg", 12);
        builder.AddAttribute(2, "Class", "updatedate-tr-sticky mb-5");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(itemContent =>
        {
            itemContent.OpenComponent<LastUpdatedTime>(4);
            itemContent.AddAttribute(5, "UpdatedAt", ProjectDesignReviewPlan.ProjectLocation.UpdatedAt);
            itemContent.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<PMSectionStatusInfoBox>(6);
        builder.AddAttribute(7, "Status", ProjectDesignReviewPlan.ProjectLocation.Status);
        builder.CloseComponent();

        builder.OpenComponent<MudForm>(8);
        builder.AddAttribute(9, "Model", projectLocation);
        // The validator method is cast to the delegate shape MudForm expects for its Validation
        // parameter.
        builder.AddAttribute(10, "Validation", (Func<object, string, Task<IEnumerable<string>>>)projectLocationValidator.ValidateValue);
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(formContent =>
        {
            formContent.OpenComponent<ProjectLocationForm>(12);
            formContent.AddAttribute(13, "ProjectLocationInput", projectLocation);
            formContent.AddAttribute(14, "Status", ProjectDesignReviewPlan.ProjectLocation.Status);
            // The form is shown read-only; this view approves the section but does not edit it.
            formContent.AddAttribute(15, "IsEditable", false);
            formContent.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "mt-10");
        if (canApprove)
        {
            builder.OpenComponent<LoadingButton>(18);
            builder.AddAttribute(19, "ButtonType", ButtonType.Button);
            builder.AddAttribute(20, "Variant", Variant.Filled);
            builder.AddAttribute(21, "Color", Color.Primary);
            builder.AddAttribute(22, "OnClick", EventCallback.Factory.Create<string>(this, async () => await OnApprove()));
            builder.AddAttribute(23, "Text", "Approve");
            builder.AddAttribute(24, "LoadingText", "Approving");
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<PMApproveSectionStatusInfoBox>(25);
            builder.AddAttribute(26, "Status", ProjectDesignReviewPlan.ProjectLocation.Status);
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        projectLocation = new ProjectLocationFormModel(ProjectDesignReviewPlan.ProjectLocation);

        var projectLocationValidation = await projectLocationValidator.ValidateAsync(projectLocation);

        // Example: a valid model with status "pending" and PmRole "manager" gives true; the same
        // model with status "approved", or with PmRole "reviewer", gives false, and the info box
        // is shown instead.
        canApprove = projectLocationValidation.IsValid 
                     && ProjectDesignReviewPlan.ProjectLocation.Status == "pending"
                     && PmRole != "reviewer";
    }

    private async Task OnApprove()
    {
        await JsRuntime.InvokeVoidAsync("ScrollToTop");

        // Status and timestamp are set on the plan object itself before the request, so the
        // section sent below carries them and the components rendered from that object read the
        // same values.
        ProjectDesignReviewPlan.ProjectLocation.Status = "approved";
        ProjectDesignReviewPlan.ProjectLocation.UpdatedAt = DateTime.UtcNow.ToUnixTimestamp();
            

        try
        {
            var response = await Mediatr.Send(new EditPdrpRequestCommand
            {
                Id = ProjectDesignReviewPlan.Id,
                PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                Data = new KeyValuePair<string, dynamic>("ProjectLocation", ProjectDesignReviewPlan.ProjectLocation),
                Section = "projectLocation"
            });

            // A non-success response is turned into an exception so it goes through the same catch
            // as a thrown failure, which logs it and shows the error toast.
            if (!response.Data.IsSuccess)
            {
                throw new Exception("The server was unable to process this request. Please, try later.");
            }

            Toaster.Add("The section was approved.", Severity.Success);

        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);

            Toaster.Add("The server was unable to process this request. Please, try later.", Severity.Error);
        }

        // The refresh is requested after both success and failure.
        RefreshPage.CallRequestRefresh();
    }
}
