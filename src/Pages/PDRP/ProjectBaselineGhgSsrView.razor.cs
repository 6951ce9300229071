/*
 * A Blazor component for editing the baseline GHG SSR section of a project design review plan.
 * Whenever parameters are set, it copies the plan's stored section into a form model and decides
 * from the plan status and the role whether the form can be edited and saved. OnSave validates the
 * form and the model and works out the change history against the stored section. It then
 * overwrites the section as approved, bumps the plan's minor version, and sends both changes as
 * two concurrent edit commands. The render tree binds the form to the same model instance that
 * OnSave validates and converts.
 */
using Zaldetor.CosmosDB.Extensions;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.InfoBoxes;
using BrideNex.Commons.Client.Forms.Projects.PDRP;
using BrideNex.Commons.Client.Forms.Projects.PDRP.Model;
using BrideNex.Commons.Client.Input;
using BrideNex.Commons.Client.Services;
using BrideNex.Commons.Client.Shared.Misc;
using BrideNex.Commons.Client.Shared.Projects;
using BrideNex.Shared.Responses.Base;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace BrideNex.Program.Manager.Client.Pages.PDRP
{
    public class ProjectBaselineGhgSsrView : BasePDRPChangeRecord
    {
        [Parameter] public string PmRole { get; set; } = string.Empty;

        [Inject] private IJSRuntime JsRuntime { get; set; } = null!;

        [Inject] private ISnackbar Toaster { get; set; } = null!;

        [Inject] private IRefreshRequestService RefreshPage { get; set; } = null!;


        /// <summary>
        /// Passed to the form to lock or unlock its inputs, and changed during a save.
        /// </summary>
        bool isEditable;
        /// <summary>
        /// Set once per parameter change and never changed in OnSave, so the Save button stays
        /// rendered during and after a save.
        /// </summary>
        bool canSave;

        protected override void OnParametersSet()
        {

            // Rebuilt from the stored section on every parameter change, so any unsaved edits in
            // the previous model are discarded.
            projectBaselineGhgSsr = new(ProjectDesignReviewPlan.BaselineGhgSsr);

            // Example: plan status "draft" and role "author" gives true, while role "reviewer" or
            // plan status "approved" gives false.
            isEditable = ProjectDesignReviewPlan.Status != "approved" && (PmRole != "reviewer");
            canSave = isEditable;
        }

        private MudForm formApplicant = new();
        private ProjectBaselineGhgSsrFormModel.ProjectBaselineGhgSsrFluentValidator projectBaselineGhgSsrFluentValidator = new();
        private ProjectBaselineGhgSsrFormModel projectBaselineGhgSsr = new();


        private async Task OnSave()
        {
            // Triggers the per-field validation of the live MudForm. The whole-model fluent check
            // below must also pass before anything is written.
            await formApplicant.Validate();
            if (projectBaselineGhgSsrFluentValidator.Validate(projectBaselineGhgSsr).IsValid && formApplicant.IsValid)
            {
                // Locks the inputs while the save is in flight.
                isEditable = false;
                await JsRuntime.InvokeVoidAsync("ScrollToTop");

                // Must run before the section is overwritten below, because it compares the edited
                // model with the values still stored on the plan.
                List<Zaldetor.Model.Projects.PDRP.PDRPChangedProperty> properties = ProjectBaselineGhgSsrFormModel.GetChangerHistory("BaselineGhgSsr", projectBaselineGhgSsr, ProjectDesignReviewPlan.BaselineGhgSsr);

                // Example: a minor version of 3 becomes 4, and 4 is the value sent in the
                // "minorVersion" command.
                ProjectDesignReviewPlan.MinorVersion += 1;
                ProjectDesignReviewPlan.BaselineGhgSsr = projectBaselineGhgSsr.ToDbEntity();
                // Saving by the PM marks the section approved straight away, without a separate
                // approval step.
                ProjectDesignReviewPlan.BaselineGhgSsr.Status = "approved";
                ProjectDesignReviewPlan.BaselineGhgSsr.UpdatedAt = DateTime.UtcNow.ToUnixTimestamp();

                try
                {
                    List<Task<DataCommandClientResponse<ApiResponseDto>>> tasks = new List<Task<DataCommandClientResponse<ApiResponseDto>>>();

                    tasks.Add(Mediatr.Send(new EditPdrpRequestCommand
                    {
                        Id = ProjectDesignReviewPlan.Id,
                        PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                        Data = new("ProjectBaselineGhgSsr", ProjectDesignReviewPlan.BaselineGhgSsr),
                        Section = "baselineGhgSsr"
                    }));

                    tasks.Add(Mediatr.Send(new EditPdrpRequestCommand
                    {
                        Id = ProjectDesignReviewPlan.Id,
                        PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                        Data = new("int", ProjectDesignReviewPlan.MinorVersion),
                        Section = "minorVersion"
                    }));

                    // Waits for both commands. A thrown exception from either send surfaces here
                    // and goes to the catch block.
                    await Task.WhenAll(tasks);

                    // Both tasks are complete at this point, so reading Result does not block. A
                    // single unsuccessful response is enough to treat the whole submission as
                    // failed.
                    if (tasks.Any(x => x.Result.Data.IsSuccess == false))
                    {
                        throw new Exception("We were unable to process your submission. Please, try later.");
                    }

                    // The change record is created only after both edits report success.
                    CreatePDRPChangeRecord(properties, "GHG SSRs relevant to the Baseline Scenario", true);

                    Toaster.Add("Your changes were submitted.", Severity.Success);
                }
                catch (Exception err)
                {
                    Console.WriteLine(err);
                    Toaster.Add("We were unable to process your submission. Please, try later.", Severity.Error);
                }

                // Runs after both success and failure to re-enable the inputs unless the plan as a
                // whole is approved.
                isEditable = ProjectDesignReviewPlan.Status != "approved";

                // Asks the page to refresh whether or not the submission succeeded.
                RefreshPage.CallRequestRefresh();
            }
            else
            {
                Toaster.Add("Failed to save form. Please ensure all GHG SSRs have been filled out where required.", Severity.Error);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The sequence numbers are fixed literals so Blazor's diffing can match each node
            // between renders.
            builder.OpenComponent<MudItem>(0);
            builder.AddAttribute(1, "lg", 12);
            builder.AddAttribute(2, "Class", "updatedate-tr-sticky mb-5");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(itemBuilder =>
            {
                itemBuilder.OpenComponent<LastUpdatedTime>(4);
                itemBuilder.AddAttribute(5, "UpdatedAt", ProjectDesignReviewPlan.BaselineGhgSsr.UpdatedAt);
                itemBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(6, "\r\n\r\n");

            builder.OpenComponent<PMSectionStatusInfoBox>(7);
            // Always passes true here, regardless of the role or plan status.
            builder.AddAttribute(8, "IsEditable", true);
            builder.AddAttribute(9, "Status", ProjectDesignReviewPlan.BaselineGhgSsr.Status);
            builder.CloseComponent();
            builder.AddMarkupContent(10, "\r\n\r\n");

            builder.OpenComponent<MudForm>(11);
            builder.AddAttribute(12, "Model", projectBaselineGhgSsr);
            // Gives MudForm the fluent validator's per-property check, so field errors appear as
            // the user types.
            builder.AddAttribute(13, "Validation", (Func<object, string, Task<IEnumerable<string>>>)projectBaselineGhgSsrFluentValidator.ValidateValue);
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(formBuilder =>
            {
                formBuilder.OpenComponent<ProjectBaselineGhgSsrForm>(15);
                formBuilder.AddAttribute(16, "ProjectBaselineGhgSsrInput", projectBaselineGhgSsr);
                formBuilder.AddAttribute(17, "IsEditable", isEditable);
                formBuilder.CloseComponent();
            }));
            // Replaces the initial MudForm instance with the rendered one, so that OnSave
            // validates the form actually on screen.
            builder.AddComponentReferenceCapture(18, value => formApplicant = (MudForm)value);
            builder.CloseComponent();

            // Without save rights, the form is shown with no action button.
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
    }
}
