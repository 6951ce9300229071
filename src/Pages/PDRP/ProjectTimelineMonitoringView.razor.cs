/*
 * Shows the monitoring-timeline part of a design review plan as a form, plus a Save button when
 * the plan status and role allow editing; saving validates, approves and stores the section.
 * OnParametersSet rebuilds the form model from ProjectDesignReviewPlan.ProjectTimeline and sets
 * the flags that BuildRenderTree reads. OnSave validates through the captured MudForm, copies the
 * model back into the plan, stamps status and time, then sends one edit command per field in
 * parallel. A change record is written only when every command reports success, and a page refresh
 * is requested after either outcome.
 */
using Zaldetor.CosmosDB.Extensions;
using Zaldetor.Model.Projects.PDRP;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.InfoBoxes;
using BrideNex.Commons.Client.Forms.Projects.PIN;
using BrideNex.Commons.Client.Forms.Projects.PIN.Model;
using BrideNex.Commons.Client.Services;
using BrideNex.Commons.Client.Input;
using BrideNex.Commons.Client.Shared.Misc;
using BrideNex.Commons.Client.Shared.Projects;
using BrideNex.Shared.Responses.Base;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;

namespace BrideNex.Program.Manager.Client.Pages.PDRP
{

public class ProjectTimelineMonitoringView : BasePDRPChangeRecord
{
    
    /// <summary>
    /// Passed to the form as IsEditable and recomputed after a save attempt.
    /// </summary>
    private bool isEditable = false;
    /// <summary>
    /// Decides whether the Save button is rendered; only OnParametersSet assigns it, so a save does
    /// not hide the button until parameters are set again.
    /// </summary>
    private bool canSave = false;

    [Inject]
    private IJSRuntime JsRuntime { get; set; } = default!;
    [Inject]
    private ISnackbar Toaster { get; set; } = default!;
    
    [Inject]
    private IRefreshRequestService RefreshPage { get; set; } = default!;
    
    [Parameter]
    public string PmRole { get; set; } = string.Empty;
    
    /// <summary>
    /// Reassigned by the reference capture during rendering; OnSave validates whichever instance
    /// that capture last assigned.
    /// </summary>
    private MudForm formApplicant = new MudForm();
    private ProjectTimelineFormModel.ProjectTimelineMonitoringValidator projectTimelineValidator = new();
    private ProjectTimelineFormModel projectTimeline = new();

    /// <summary>
    /// Sequence numbers are fixed literals per source position so Blazor's diff can match frames
    /// between renders; each must stay unique and unchanged for its position.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudItem>(0);
        builder.AddAttribute(1, "lg", 12);
        builder.AddAttribute(2, "Class", "updatedate-tr-sticky");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(itemContent =>
        {
            itemContent.OpenComponent<LastUpdatedTime>(4);
            itemContent.AddAttribute(5, "UpdatedAt", ProjectDesignReviewPlan.ProjectTimeline.UpdatedAt);
            itemContent.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<PMSectionStatusInfoBox>(7);
        builder.AddAttribute(8, "IsEditable", true);
        builder.AddAttribute(9, "Status", ProjectDesignReviewPlan.ProjectTimeline.MonitoringStatus);
        builder.CloseComponent();

        builder.OpenComponent<MudForm>(11);
        builder.AddAttribute(12, "Model", projectTimeline);
        // Hands the validator's ValidateValue to MudForm as its per-field validation delegate, so
        // Validate in OnSave runs these rules.
        builder.AddAttribute(13, "Validation", (Func<object, string, Task<IEnumerable<string>>>)projectTimelineValidator.ValidateValue);
        builder.AddAttribute(14, "ChildContent", (RenderFragment)(formContent =>
        {
            formContent.OpenComponent<ProjectTimelineMonitoringForm>(15);
            formContent.AddAttribute(16, "ProjectTimelineInput", projectTimeline);
            formContent.AddAttribute(17, "IsEditable", isEditable);
            formContent.CloseComponent();
        }));
        // Captures the rendered MudForm into formApplicant; OnSave depends on this having run at
        // least once.
        builder.AddComponentReferenceCapture(18, value => formApplicant = (MudForm)value);
        builder.CloseComponent();

        // The button is emitted only for editable plans, so reviewers and approved plans see a
        // read-only form.
        if (canSave)
        {
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "mt-10");
            builder.OpenComponent<LoadingButton>(21);
            builder.AddAttribute(22, "ButtonType", ButtonType.Button);
            builder.AddAttribute(23, "Variant", Variant.Filled);
            builder.AddAttribute(24, "Color", Color.Primary);
            builder.AddAttribute(25, "OnClick", EventCallback.Factory.Create<string>(this, async () => await OnSave()));
            builder.AddAttribute(26, "Text", "Save");
            builder.AddAttribute(27, "LoadingText", "Saving");
            builder.CloseComponent();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Runs on every parameter update, replacing projectTimeline with a fresh copy, so unsaved
    /// edits are lost when the parent passes parameters again. Example: Status "approved" or PmRole
    /// "reviewer" gives isEditable false; any other pair gives true.
    /// </summary>
    protected override void OnParametersSet()
    {
        projectTimeline = new ProjectTimelineFormModel(ProjectDesignReviewPlan.ProjectTimeline);
        isEditable = ProjectDesignReviewPlan.Status != "approved" && PmRole != "reviewer";
        canSave = isEditable;
    }

    private async Task OnSave()
    {
        await formApplicant.Validate();
        if (formApplicant.IsValid)
        {
            // Locks the form before the awaited calls so fields cannot change while the save is in
            // flight.
            isEditable = false;
            await JsRuntime.InvokeVoidAsync("ScrollToTop");

            // Must run before the next line overwrites the plan's timeline, because it compares
            // the edited model with the stored entity; in the other order both sides would be the
            // new values.
            var properties = ProjectTimelineFormModel.GetChangerHistoryTimeMonitoring("ProjectTimeline",  projectTimeline, ProjectDesignReviewPlan.ProjectTimeline);
            ProjectDesignReviewPlan.ProjectTimeline = projectTimeline.ToDbEntity();
            // The plan object is marked approved and stamped locally before any server call, and
            // these values stay set even if the calls below fail.
            ProjectDesignReviewPlan.ProjectTimeline.MonitoringStatus = "approved";
            ProjectDesignReviewPlan.ProjectTimeline.UpdatedAt = DateTime.UtcNow.ToUnixTimestamp();
            
            // update changes to api
            try
            {
                // One EditPdrpRequestCommand per field, each addressing a path in Section with a
                // type tag and value in Data; all are started before any is awaited.
                var tasks = new List<Task<DataCommandClientResponse<ApiResponseDto>>>();
                    tasks.Add(Mediatr.Send(new EditPdrpRequestCommand()
                    {
                        Id = ProjectDesignReviewPlan.Id,
                        PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                        Data = new KeyValuePair<string, object>("long", ProjectDesignReviewPlan.ProjectTimeline.BaselineMeasurementDate),
                        Section = "projectTimeline/baselineMeasurementDate"
                    }));
                    tasks.Add(Mediatr.Send(new EditPdrpRequestCommand()
                    {
                        Id = ProjectDesignReviewPlan.Id,
                        PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                        Data = new KeyValuePair<string, object>("long", ProjectDesignReviewPlan.ProjectTimeline.FirstPeriodMeasurementDate),
                        Section = "projectTimeline/firstPeriodMeasurementDate"
                    }));
                    tasks.Add(Mediatr.Send(new EditPdrpRequestCommand()
                    {
                        Id = ProjectDesignReviewPlan.Id,
                        PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                        Data = new KeyValuePair<string, object>("int", ProjectDesignReviewPlan.ProjectTimeline.MonitoringFrequency),
                        Section = "projectTimeline/monitoringFrequency"
                    }));
                    tasks.Add(Mediatr.Send(new EditPdrpRequestCommand()
                    {
                        Id = ProjectDesignReviewPlan.Id,
                        PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                        Data = new KeyValuePair<string, object>("long", ProjectDesignReviewPlan.ProjectTimeline.FirstMonitoringDate),
                        Section = "projectTimeline/firstMonitoringDate"
                    }));
                       
                    tasks.Add(Mediatr.Send(new EditPdrpRequestCommand()
                    {
                        Id = ProjectDesignReviewPlan.Id,
                        PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                        Data = new KeyValuePair<string, object>("string", ProjectDesignReviewPlan.ProjectTimeline.MonitoringStatus),
                        Section = "projectTimeline/monitoringStatus"
                    }));
                    tasks.Add(Mediatr.Send(new EditPdrpRequestCommand()
                    {
                        Id = ProjectDesignReviewPlan.Id,
                        PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                        Data = new KeyValuePair<string, object>("long", ProjectDesignReviewPlan.ProjectTimeline.UpdatedAt),
                        Section = "projectTimeline/updatedAt"
                    }));

                    // Waits for every command; a faulted task makes this throw, which lands in the
                    // catch below.
                    await Task.WhenAll(tasks);

                    // Any response with IsSuccess false turns into an exception, so the error
                    // toast is shown and no change record is created.
                    if (tasks.Any(x => x.Result.Data.IsSuccess == false)) 
                    {
                        throw new Exception("We were unable to process your submission. Please, try later.");
                    }
                    
                    // create project snapshot change record
                    CreatePDRPChangeRecord(properties,  "Project Timeline – Monitoring Timeline", true);
                
                Toaster.Add("The section was approved.", Severity.Success);
            }
            catch (Exception e)
            {
                // Writes the exception to the console; the user only sees the generic toast.
                Console.WriteLine(e);
                Toaster.Add("We were unable to process your submission. Please, try later.", Severity.Error);
            }

            // Recomputed from the plan status alone; PmRole is not checked here.
            isEditable = ProjectDesignReviewPlan.Status != "approved";
            // Requested on both the success and the failure path.
            RefreshPage.CallRequestRefresh();
        }
    }
}

}
