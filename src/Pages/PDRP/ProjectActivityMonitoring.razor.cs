/*
 * Loads, edits and saves the Project Activity Monitoring section of the design review plan
 * provided through BasePDRPChangeRecord. Each time parameters are set, it rebuilds the form model
 * from the stored section and decides whether editing is allowed from the plan status and PmRole.
 * The render tree shows the last update time, a status box, a MudForm bound to the model with
 * fluent validation, and a save button only when editing is allowed. Saving validates the captured
 * form, builds a change history, replaces and stamps the stored section, sends it through MediatR,
 * records the change on success, and requests a page refresh whatever the outcome.
 */
using Zaldetor.CosmosDB.Extensions;
using Zaldetor.Model.Projects.PIN;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.InfoBoxes;
using BrideNex.Commons.Client.Forms.Projects.PDRP;
using BrideNex.Commons.Client.Forms.Projects.PDRP.Model;
using BrideNex.Commons.Client.Input;
using BrideNex.Commons.Client.Services;
using BrideNex.Commons.Client.Shared.Misc;
using BrideNex.Commons.Client.Shared.Projects;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;


namespace BrideNex.Program.Manager.Client.Pages.PDRP
{
    public class ProjectActivityMonitoringView : BasePDRPChangeRecord
    {
        [Inject] private IJSRuntime JsRuntime { get; set; }

        [Inject] private ISnackbar Toaster { get; set; }

        private bool isEditable = false;
        [Parameter] public string PmRole { get; set; } = string.Empty;
        /// <summary>
        /// Placeholder instance that the component reference capture replaces once the form
        /// renders, so OnSave validates the MudForm actually on screen.
        /// </summary>
        MudForm formApplicant = new MudForm();
        ProjectActivityMonitoringFormModel.ProjectActivityMonitoringFluentValidator projectActivityMonitoringFluentValidator = new ProjectActivityMonitoringFormModel.ProjectActivityMonitoringFluentValidator();

        /// <summary>
        /// Rebuilt in OnParametersSet, so unsaved edits are discarded whenever the parent supplies
        /// parameters again.
        /// </summary>
        ProjectActivityMonitoringFormModel projectActivityMonitoring = new ProjectActivityMonitoringFormModel();

        [Inject] IRefreshRequestService RefreshPage { get; set; }

        /// <summary>
        /// Set to the same value as isEditable and decides only whether the save button is
        /// rendered.
        /// </summary>
        private bool canSave = false;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed per source position and must stay the same across renders
            // for diffing; gaps such as 6 and 10 are allowed.
            builder.OpenComponent<MudItem>(0);
            builder.AddAttribute(1, "lg", 12);
            builder.AddAttribute(2, "Class", "updatedate-tr-sticky mb-5");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<LastUpdatedTime>(4);
                content.AddAttribute(5, "UpdatedAt", ProjectDesignReviewPlan.ProjectActivityMonitoring.UpdatedAt);
                content.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<PMSectionStatusInfoBox>(7);
            builder.AddAttribute(8, "IsEditable", true);
            builder.AddAttribute(9, "Status", ProjectDesignReviewPlan.ProjectActivityMonitoring.Status);
            builder.CloseComponent();

            builder.OpenComponent<MudForm>(11);
            builder.AddAttribute(12, "Model", projectActivityMonitoring);
            // Cast to the delegate type that MudForm's Validation parameter accepts; the form
            // calls it with the model and a property name for each field.
            builder.AddAttribute(13, "Validation", (Func<object, string, Task<IEnumerable<string>>>)projectActivityMonitoringFluentValidator.ValidateValue);
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<ProjectActivityMonitoringForm>(15);
                content.AddAttribute(16, "ProjectActivityMonitoringInput", projectActivityMonitoring);
                content.AddAttribute(17, "IsEditable", isEditable);
                content.CloseComponent();
            }));
            // Runs after rendering and overwrites the placeholder field with the live form
            // instance.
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
                builder.AddAttribute(25, "OnClick", EventCallback.Factory.Create<string>(this, OnSave));
                builder.AddAttribute(26, "Text", "Save");
                builder.AddAttribute(27, "LoadingText", "Saving");
                builder.CloseComponent();
                builder.CloseElement();
            }
        }

        protected override void OnParametersSet()
        {
            projectActivityMonitoring = new ProjectActivityMonitoringFormModel(ProjectDesignReviewPlan.ProjectActivityMonitoring);
            // Example: a plan status of "approved" or a role of "reviewer" makes the form
            // read-only, while any other pair, including the default empty role, allows editing;
            // both comparisons are exact and case-sensitive.
            isEditable = ProjectDesignReviewPlan.Status != "approved" && PmRole != "reviewer";
            canSave = isEditable;
        }

        public async Task OnSave()
        {
            // Validate must finish before IsValid is read; when the form is invalid, nothing is
            // changed, sent or refreshed.
            await formApplicant.Validate();
            if (formApplicant.IsValid)
            {
                await JsRuntime.InvokeVoidAsync("ScrollToTop");
                // History must be computed before the assignment below replaces ProjectActivityMonitoring,
                // since the stored section is what the form values are compared against.
                var properties = ProjectActivityMonitoringFormModel.GetChangerHistory(nameof(ProjectDesignReviewPlan.ProjectActivityMonitoring), projectActivityMonitoring, ProjectDesignReviewPlan.ProjectActivityMonitoring);


                ProjectDesignReviewPlan.ProjectActivityMonitoring = projectActivityMonitoring.ToDbEntity();
                // Each successful validation marks the section "approved" and stamps UpdatedAt
                // with the current UTC time as a Unix timestamp.
                ProjectDesignReviewPlan.ProjectActivityMonitoring.Status = "approved";
                ProjectDesignReviewPlan.ProjectActivityMonitoring.UpdatedAt = DateTime.UtcNow.ToUnixTimestamp();

                try
                {
                    // The payload is keyed by the property name, with a separate camelCase section
                    // name, and targets the plan by Id and ProjectPeriodId.
                    var response = await Mediatr.Send(new EditPdrpRequestCommand()
                    {
                        Id = ProjectDesignReviewPlan.Id,
                        PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                        Data = new KeyValuePair<string, object>(nameof(ProjectDesignReviewPlan.ProjectActivityMonitoring), ProjectDesignReviewPlan.ProjectActivityMonitoring),
                        Section = "projectActivityMonitoring"
                    });


                    // A failure reply becomes an exception so the catch below shows one error
                    // toast, and the change record is then skipped; the local section has already
                    // been replaced at that point.
                    if (response.Data.IsSuccess == false)
                    {
                        throw new Exception("The server was unable to process this request. Please, try later.");
                    }

                    CreatePDRPChangeRecord(properties, "Project Activity Monitoring", true);
                    Toaster.Add("Your changes were submitted.", Severity.Success);
                }
                catch (Exception ex)
                {

                    Console.WriteLine(ex);
                    Toaster.Add("We were unable to process your submission. Please, try later.", Severity.Error);
                }

                // Runs after both success and failure, so the page reloads its data either way.
                RefreshPage.CallRequestRefresh();

            }
        }

    }

}
