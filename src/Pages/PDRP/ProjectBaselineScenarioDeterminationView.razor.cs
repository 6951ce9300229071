/*
 * A read-only Blazor view for approving the baseline scenario determination section of a project
 * design review plan. On each parameter change, it rebuilds the form model from the stored section
 * and validates it asynchronously. It offers approval only for a valid, pending section and a role
 * other than "reviewer". OnApprove marks the stored section approved with the current timestamp,
 * sends it in one edit command, reports the outcome in a toast, and always requests a page
 * refresh. Until the plan reports it is ready for this step, only a heading and a notice are
 * rendered.
 */
using Zaldetor.CosmosDB.Extensions;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.InfoBoxes;
using BrideNex.Commons.Client.Forms.Projects.PIN;
using BrideNex.Commons.Client.Forms.Projects.PIN.Model;
using BrideNex.Commons.Client.Input;
using BrideNex.Commons.Client.Services;
using BrideNex.Commons.Client.Shared.Misc;
using BrideNex.Shared.Responses.Base;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrideNex.Program.Manager.Client.Pages.PDRP
{
    public class ProjectBaselineScenarioDeterminationView : ComponentBase
    {
        [Parameter] public string PmRole { get; set; } = string.Empty;

        [Inject] private IJSRuntime JsRuntime { get; set; } = null!;

        [Inject] private ISnackbar Toaster { get; set; } = null!;

        [Inject] private MediatR.IMediator Mediatr { get; set; } = null!;

        [Inject] private IRefreshRequestService RefreshPage { get; set; } = null!;


        /// <summary>
        /// The approval mutates this object directly before sending it, so the caller's instance
        /// also carries the new status.
        /// </summary>
        [Parameter] public Zaldetor.Model.Projects.PDRP.ProjectDesignReviewPlan ProjectDesignReviewPlan { get; set; } = new();

        [Parameter] public Zaldetor.Model.Projects.Project Project { get; set; } = new();

        private ProjectBaselineScenarioDeterminationFormModel.ProjectBaselineDeterminationValidator projectBaselineDeterminationValidator = new();
        /// <summary>
        /// Only displayed and validated here, since the form is always rendered read-only.
        /// </summary>
        private ProjectBaselineScenarioDeterminationFormModel projectBaselineDetermination = new();


        protected override async Task OnParametersSetAsync()
        {
            // Built fresh from the stored section each time parameters change, so the validation
            // below always reflects the saved data.
            projectBaselineDetermination = new(ProjectDesignReviewPlan.ProjectBaselineDetermination);

            ValidationResult validationResult = await projectBaselineDeterminationValidator.ValidateAsync(projectBaselineDetermination);
            // Example: a valid model with status "pending" and role "author" gives true. Status
            // "approved" or role "reviewer" gives false, and the status box is shown instead of
            // the button.
            canApprove = validationResult.IsValid && ProjectDesignReviewPlan.ProjectBaselineDetermination.Status == "pending" && (PmRole != "reviewer");
            
        }

        /// <summary>
        /// Computed only in OnParametersSetAsync and read during rendering.
        /// </summary>
        bool canApprove;

        private async Task OnApprove()
        {
            // Scrolls to the top before the request, so the toast and the status box are in view.
            await JsRuntime.InvokeVoidAsync("ScrollToTop");

            // Status and timestamp are set locally before sending, and the whole section object is
            // then sent with them. A failed request does not reset these local changes.
            ProjectDesignReviewPlan.ProjectBaselineDetermination.Status = "approved";
            ProjectDesignReviewPlan.ProjectBaselineDetermination.UpdatedAt = DateTime.UtcNow.ToUnixTimestamp();

            try
            {
                ApiResponseDto editResponse = (await Mediatr.Send(new EditPdrpRequestCommand
                {
                    Id = ProjectDesignReviewPlan.Id,
                    PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                    Data = new("ProjectBaselineDetermination", ProjectDesignReviewPlan.ProjectBaselineDetermination),
                    Section = "projectBaselineDetermination"
                })).Data;

                // An unsuccessful response is turned into an exception, so it reaches the same
                // catch block and error toast as a transport failure.
                if (!editResponse.IsSuccess)
                {
                    throw new Exception("The server was unable to process this request. Please, try later.");
                }

                Toaster.Add("Congratulations, this section was approved!", Severity.Success);
            }
            catch (Exception err)
            {
                Console.WriteLine(err);
                Toaster.Add("We were unable to process your submission. Please, try later.", Severity.Error);
            }

            // Runs on success and on failure alike, so the page reloads its state in both cases.
            RefreshPage.CallRequestRefresh();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Whether the earlier sections are approved decides between the full section view and
            // the placeholder notice.
            if (ProjectDesignReviewPlan.ReadyForBaselineDetermination())
            {
                // The sequence numbers are fixed literals, including across both branches, so
                // Blazor's diffing can tell the nodes apart.
                builder.OpenComponent<MudItem>(0);
                builder.AddAttribute(1, "lg", 12);
                builder.AddAttribute(2, "Class", "updatedate-tr-sticky mb-5");
                builder.AddAttribute(3, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    itemBuilder.OpenComponent<LastUpdatedTime>(4);
                    itemBuilder.AddAttribute(5, "UpdatedAt", ProjectDesignReviewPlan.ProjectBaselineDetermination.UpdatedAt);
                    itemBuilder.CloseComponent();
                }));
                builder.CloseComponent();

                builder.OpenComponent<PMSectionStatusInfoBox>(6);
                builder.AddAttribute(7, "Status", ProjectDesignReviewPlan.ProjectBaselineDetermination.Status);
                builder.CloseComponent();

                builder.OpenComponent<MudForm>(8);
                builder.AddAttribute(9, "Model", projectBaselineDetermination);
                // Gives the read-only fields their validation messages, so any reason the Approve
                // button is missing is visible.
                builder.AddAttribute(10, "Validation", (Func<object, string, Task<IEnumerable<string>>>)projectBaselineDeterminationValidator.ValidateValue);
                builder.AddAttribute(11, "ChildContent", (RenderFragment)(formBuilder =>
                {
                    formBuilder.OpenComponent<ProjectBaselineScenarioDeterminationForm>(12);
                    formBuilder.AddAttribute(13, "ProjectBaselineScenarioDeterminationInput", projectBaselineDetermination);
                    // The form stays read-only in every state. Approving is the only action this
                    // view offers.
                    formBuilder.AddAttribute(14, "IsEditable", false);
                    formBuilder.AddAttribute(15, "ShowEditInfoText", true);
                    formBuilder.AddAttribute(16, "Status", ProjectDesignReviewPlan.ProjectBaselineDetermination.Status);
                    formBuilder.AddAttribute(17, "NeedsToConfirmBaselineScenario", false);
                    formBuilder.CloseComponent();
                }));
                builder.CloseComponent();

                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "mt-10");
                // The button and the status box share the same wrapper div, so the spacing is
                // identical in both cases.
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
                    builder.AddAttribute(28, "Status", ProjectDesignReviewPlan.ProjectBaselineDetermination.Status);
                    builder.CloseComponent();
                }
                builder.CloseElement();
            }
            else
            {
                // The placeholder shown until the plan reports that it is ready for baseline
                // determination.
                builder.OpenComponent<MudText>(29);
                builder.AddAttribute(30, "Typo", Typo.h4);
                builder.AddAttribute(31, "Class", "mb-8");
                builder.AddAttribute(32, "ChildContent", (RenderFragment)(titleBuilder =>
                {
                    titleBuilder.AddContent(33, "Baseline Scenario Determination");
                }));
                builder.CloseComponent();
                builder.AddMarkupContent(34, "\r\n    ");

                builder.OpenComponent<MudText>(35);
                builder.AddAttribute(36, "Typo", Typo.h5);
                builder.AddAttribute(37, "Class", "mb-8");
                builder.AddAttribute(38, "ChildContent", (RenderFragment)(noticeBuilder =>
                {
                    noticeBuilder.AddMarkupContent(39, "<b>This section will be available once all the previous sections are approved.</b>");
                }));
                builder.CloseComponent();
            }
        }
    }
}
