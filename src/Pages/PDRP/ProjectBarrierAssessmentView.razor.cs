/*
 * Renders the barrier assessment section of a design review plan as a last-updated banner, a
 * status box, a validated form and, when editing is allowed, a Save button. OnParametersSet copies
 * the plan's section into a form model and decides editability from the plan status and PmRole.
 * OnSave validates the form, computes change history against the old section, bumps the minor
 * version, overwrites the section and sends two edit commands in parallel. It then records the
 * change or shows an error toast, and requests a page refresh.
 */
using Zaldetor.CosmosDB.Extensions;
using Zaldetor.Model.Projects.PDRP;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.InfoBoxes;
using BrideNex.Commons.Client.Forms.Projects.PDRP;
using BrideNex.Commons.Client.Forms.Projects.PDRP.Model;
using BrideNex.Commons.Client.Input;
using BrideNex.Commons.Client.Services;
using BrideNex.Commons.Client.Shared.Misc;
using BrideNex.Commons.Client.Shared.Projects;
using BrideNex.Shared.Responses.Base;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;

namespace BrideNex.Program.Manager.Client.Pages.PDRP
{
    public class ProjectBarrierAssessmentView : BasePDRPChangeRecord
    {
        [Inject]
        private IJSRuntime JsRuntime { get; set; }

        [Inject]
        private ISnackbar Toaster { get; set; }

        [Inject]
        private IRefreshRequestService RefreshPage { get; set; }

        /// <summary>
        /// The initial instance is replaced by the component reference captured during render, so
        /// OnSave validates the form that is actually on the page.
        /// </summary>
        private MudForm formApplicant = new MudForm();
        private ProjectBarrierAssessmentFormModel.ProjectBarrierAssessmentFluentValidator projectBarrierAssessmentFluentValidator = new ProjectBarrierAssessmentFormModel.ProjectBarrierAssessmentFluentValidator();

        private ProjectBarrierAssessmentFormModel projectBarrierAssessment = new ProjectBarrierAssessmentFormModel();

        private bool isEditable;
        /// <summary>
        /// Set only in OnParametersSet, so the Save button keeps showing after OnSave changes
        /// isEditable, until parameters are set again.
        /// </summary>
        private bool canSave;

        /// <summary>
        /// Sequence numbers are fixed literals so the diff stays stable; the conditional Save block
        /// owns 19 to 27.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudItem>(0);
            builder.AddAttribute(1, "lg", 12);
            builder.AddAttribute(2, "Class", "updatedate-tr-sticky mb-5");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(childBuilder =>
            {
                childBuilder.OpenComponent<LastUpdatedTime>(4);
                childBuilder.AddAttribute(5, "UpdatedAt", ProjectDesignReviewPlan.BarrierAssessment.UpdatedAt);
                childBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(6, "\r\n\r\n");

            builder.OpenComponent<PMSectionStatusInfoBox>(7);
            builder.AddAttribute(8, "IsEditable", true);
            builder.AddAttribute(9, "Status", ProjectDesignReviewPlan.BarrierAssessment.Status);
            builder.CloseComponent();
            builder.AddMarkupContent(10, "\r\n\r\n");

            builder.OpenComponent<MudForm>(11);
            builder.AddAttribute(12, "Model", projectBarrierAssessment);
            // The cast gives MudForm a per-field validation delegate backed by the fluent
            // validator's ValidateValue.
            builder.AddAttribute(13, "Validation", (Func<object, string, Task<IEnumerable<string>>>)projectBarrierAssessmentFluentValidator.ValidateValue);
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(childBuilder =>
            {
                childBuilder.OpenComponent<ProjectBarrierAssessmentForm>(15);
                childBuilder.AddAttribute(16, "ProjectBarrierAssessmentInput", projectBarrierAssessment);
                childBuilder.AddAttribute(17, "IsEditable", isEditable);
                childBuilder.CloseComponent();
            }));
            builder.AddComponentReferenceCapture(18, value => formApplicant = (MudForm)value);
            builder.CloseComponent();

            if (canSave)
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "mt-10");
                builder.OpenComponent<LoadingButton>(21);
                builder.AddAttribute(22, "ButtonType", ButtonType.Button);
                builder.AddAttribute(23, "Variant", Variant.Filled);
                builder.AddAttribute(24, "Color", Color.Primary);
                builder.AddAttribute(25, "OnClick", EventCallback.Factory.Create<string>(this, (Func<Task>)OnSave));
                builder.AddAttribute(26, "Text", "Save");
                builder.AddAttribute(27, "LoadingText", "Saving");
                builder.CloseComponent();
                builder.CloseElement();
            }
        }

        private async Task OnSave()
        {
            // Validate runs the field validators first; IsValid is only meaningful after it
            // completes.
            await formApplicant.Validate();

            if (formApplicant.IsValid)
            {
                // Build track record

                isEditable = false;

                await JsRuntime.InvokeVoidAsync("ScrollToTop");

                // Must run before the section is overwritten below, because it compares the edited
                // form values with the existing section.
                var properties = ProjectBarrierAssessmentFormModel.GetChangerHistory(nameof(ProjectDesignReviewPlan.BarrierAssessment), projectBarrierAssessment, ProjectDesignReviewPlan.BarrierAssessment);

                ProjectDesignReviewPlan.MinorVersion += 1;
                ProjectDesignReviewPlan.BarrierAssessment = projectBarrierAssessment.ToDbEntity();
                // The saved section is always marked approved and stamped with the current UTC
                // time as a Unix timestamp.
                ProjectDesignReviewPlan.BarrierAssessment.Status = "approved";
                ProjectDesignReviewPlan.BarrierAssessment.UpdatedAt = DateTime.UtcNow.ToUnixTimestamp();

                try
                {
                    var tasks = new List<Task<DataCommandClientResponse<ApiResponseDto>>>();

                    // Sends one command per section, so the barrier assessment and the minor
                    // version are persisted as separate edits.
                    tasks.Add(Mediatr.Send(new EditPdrpRequestCommand
                    {
                        Id = ProjectDesignReviewPlan.Id,
                        PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                        Data = new KeyValuePair<string, object>("ProjectBarrierAssessment", ProjectDesignReviewPlan.BarrierAssessment),
                        Section = "barrierAssessment"
                    }));

                    tasks.Add(Mediatr.Send(new EditPdrpRequestCommand
                    {
                        Id = ProjectDesignReviewPlan.Id,
                        PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                        Data = new KeyValuePair<string, object>("int", ProjectDesignReviewPlan.MinorVersion),
                        Section = "minorVersion"
                    }));

                    // If either send throws, WhenAll rethrows and the catch block handles it,
                    // skipping the change record and success toast.
                    await Task.WhenAll(tasks);

                    // validate errors
                    var hasErrors = tasks.Any(x => !(x.Result.Data.IsSuccess));

                    // A command that completes without throwing but reports IsSuccess false is
                    // routed to the same catch path. As a result, CreatePDRPChangeRecord runs only
                    // when both edits succeed.
                    if (hasErrors)
                        throw new Exception("We were unable to process your submission. Please, try later.");

                    CreatePDRPChangeRecord(properties, "Barrier Assessment", true);

                    Toaster.Add("Your changes were submitted.", Severity.Success);
                }
                catch (Exception ex)
                {
                    // error handling
                    Console.WriteLine(ex);
                    Toaster.Add("We were unable to process your submission. Please, try later.", Severity.Error);
                }

                // Recomputed from the plan status alone. Unlike OnParametersSet, this does not
                // check PmRole.
                isEditable = ProjectDesignReviewPlan.Status != "approved";

                // The refresh runs whether the save succeeded or failed.
                RefreshPage.CallRequestRefresh();
            }
        }

        protected override void OnParametersSet()
        {
            // The model is rebuilt on every parameter set, so any unsaved edits in the form are
            // discarded.
            projectBarrierAssessment = new ProjectBarrierAssessmentFormModel(ProjectDesignReviewPlan.BarrierAssessment);

            // Example: with plan status "draft" and PmRole "reviewer", this gives false. With
            // status "draft" and PmRole empty, it gives true. With status "approved", it is always
            // false.
            isEditable = ProjectDesignReviewPlan.Status != "approved" && PmRole != "reviewer";
            canSave = isEditable;
        }

        /// <summary>
        /// Defaults to empty, which counts as a non-reviewer when editability is decided.
        /// </summary>
        [Parameter]
        public string PmRole { get; set; } = string.Empty;
    }
}
