/*
 * Shows the GHG SSR monitoring section of a design review plan as an editable form and saves it.
 * OnParametersSet copies the plan's section into a form model and decides whether it can be
 * edited. BuildRenderTree binds that model to a MudForm checked by the nested fluent validator,
 * and shows Save only when editing is allowed. OnSave validates through the captured form
 * reference and writes the model back into the plan as an approved section. It then bumps the
 * minor version, sends both changes in parallel, and records the change history only when both
 * succeed.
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
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;

namespace BrideNex.Program.Manager.Client.Pages.PDRP;

public class ProjectGhgSsrForMonitoringView : BasePDRPChangeRecord
{
    [Inject] private IJSRuntime JsRuntime { get; set; } = null!;

    [Inject] private ISnackbar Toaster { get; set; } = null!;

    [Inject] private IRefreshRequestService RefreshPage { get; set; } = null!;

    /// <summary>
    /// Overwritten by the reference captured at render, so OnSave validates the form that is
    /// actually on screen.
    /// </summary>
    private MudForm formApplicant = new();

    [Parameter] public string PmRole { get; set; } = string.Empty;

    private ProjectGhgSsrForMonitoringFormModel.ProjectGhgSsrForMonitoringFluentValidator
        projectGhgSsrForMonitoringFluentValidator = new();

    private ProjectGhgSsrForMonitoringFormModel projectGhgSsrForMonitoring = new();

    /// <summary>
    /// isEditable drives the inner form's inputs, while canSave shows the Save button; canSave is
    /// set only in OnParametersSet, so it keeps its value through a save until parameters are set
    /// again.
    /// </summary>
    private bool isEditable;
    private bool canSave;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals per call site so Blazor's diff can match frames
        // across renders; gaps such as 6 and 10 are harmless.
        builder.OpenComponent<MudItem>(0);
        builder.AddAttribute(1, "lg", 12);
        builder.AddAttribute(2, "Class", "updatedate-tr-sticky mb-5");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(itemBuilder =>
        {
            itemBuilder.OpenComponent<LastUpdatedTime>(4);
            itemBuilder.AddAttribute(5, "UpdatedAt", ProjectDesignReviewPlan.GhgSsrForMonitoring.UpdatedAt);
            itemBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<PMSectionStatusInfoBox>(7);
        builder.AddAttribute(8, "IsEditable", true);
        builder.AddAttribute(9, "Status", ProjectDesignReviewPlan.GhgSsrForMonitoring.Status);
        builder.CloseComponent();

        builder.OpenComponent<MudForm>(11);
        builder.AddAttribute(12, "Model", projectGhgSsrForMonitoring);
        builder.AddAttribute(13, "Validation",
            (Func<object, string, Task<IEnumerable<string>>>)projectGhgSsrForMonitoringFluentValidator.ValidateValue);
        builder.AddAttribute(14, "ChildContent", (RenderFragment)(formBuilder =>
        {
            formBuilder.OpenComponent<ProjectGhgSsrForMonitoringForm>(15);
            formBuilder.AddAttribute(16, "ProjectGhgSsrForMonitoringInput", projectGhgSsrForMonitoring);
            formBuilder.AddAttribute(17, "IsEditable", isEditable);
            formBuilder.CloseComponent();
        }));
        // Stores the rendered MudForm in formApplicant, which OnSave then validates.
        builder.AddComponentReferenceCapture(18, value => formApplicant = (MudForm)value);
        builder.CloseComponent();

        // When canSave is false, no Save button is rendered and OnSave cannot be triggered from
        // this view.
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
        // The model is rebuilt on every parameter set, so a parent re-render discards unsaved
        // edits and reloads the stored section.
        projectGhgSsrForMonitoring = new ProjectGhgSsrForMonitoringFormModel(ProjectDesignReviewPlan.GhgSsrForMonitoring);
        // For example, a plan whose Status is not "approved" with PmRole "editor" is editable; a
        // Status of "approved" or a PmRole of "reviewer" locks it.
        isEditable = ProjectDesignReviewPlan.Status != "approved" && PmRole != "reviewer";
        canSave = isEditable;
    }

    private async Task OnSave()
    {
        await formApplicant.Validate();

        // Nothing is changed or sent while any field fails validation.
        if (formApplicant.IsValid)
        {
            // Locks the inputs while the submission is in flight.
            isEditable = false;
            await JsRuntime.InvokeVoidAsync("ScrollToTop");

            // The diff must be taken against the stored section before the assignment below
            // replaces it; otherwise the model would be compared with itself.
            var properties = ProjectGhgSsrForMonitoringFormModel.GetChangerHistory("GhgSsrForMonitoring", projectGhgSsrForMonitoring,
                ProjectDesignReviewPlan.GhgSsrForMonitoring);
            // For example, MinorVersion 3 becomes 4, and that new value is what the second command
            // sends.
            ProjectDesignReviewPlan.MinorVersion += 1;
            ProjectDesignReviewPlan.GhgSsrForMonitoring = projectGhgSsrForMonitoring.ToDbEntity();
            ProjectDesignReviewPlan.GhgSsrForMonitoring.Status = "approved";
            ProjectDesignReviewPlan.GhgSsrForMonitoring.UpdatedAt = DateTime.UtcNow.ToUnixTimestamp();
            try
            {
                // Both commands start at once against the same Id and partition and differ only by
                // Section and payload.
                var tasks = new List<Task<DataCommandClientResponse<ApiResponseDto>>>
                {
                    Mediatr.Send(new EditPdrpRequestCommand
                    {
                        Id = ProjectDesignReviewPlan.Id,
                        PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                        Data = new KeyValuePair<string, object>("ProjectGhgSsrForMonitoring",
                            ProjectDesignReviewPlan.GhgSsrForMonitoring),
                        Section = "ghgSsrForMonitoring"
                    }),
                    Mediatr.Send(new EditPdrpRequestCommand
                    {
                        Id = ProjectDesignReviewPlan.Id,
                        PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                        Data = new KeyValuePair<string, object>("int",
                            ProjectDesignReviewPlan.MinorVersion),
                        Section = "minorVersion"
                    })
                };
                // If either request throws, WhenAll rethrows and control goes to the catch block.
                await Task.WhenAll(tasks);
                // Reading Result does not block here because both tasks have finished; one
                // unsuccessful response is enough to count as failure.
                if (tasks.Any(x => x.Result.Data.IsSuccess == false))
                {
                    throw new Exception("We were unable to process your submission. Please, try later.");
                }

                // The change record is written only after both updates report success.
                CreatePDRPChangeRecord(properties, "Selecting GHG SSRs for Monitorin", true);
                Toaster.Add("Your changes were submitted.", Severity.Success);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                Toaster.Add("We were unable to process your submission. Please, try later.", Severity.Error);
            }


            // Editability is recomputed from the plan status alone, without the PmRole check.
            isEditable = ProjectDesignReviewPlan.Status != "approved";
            // The refresh is requested after both success and failure.
            RefreshPage.CallRequestRefresh();
        }
    }
}
