/*
 * Shows a project interest note's monitoring timeline in a form and saves it back field by field.
 * Each time parameters arrive, the note's timeline is copied into a form model, and editability is
 * set from the note status and the role. Saving validates the form and writes the model back onto
 * the note. It then marks the timeline approved, stamps it with the current UTC Unix time, and
 * sends six edit commands through MediatR at once. One toast reports the outcome, and a page
 * refresh is always requested.
 */
using Zaldetor.CosmosDB.Extensions;
using Zaldetor.Model.Projects.PIN;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.PIN.Model;
using BrideNex.Commons.Client.Services;
using BrideNex.Commons.Client.Shared.Misc;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;
using MudBlazor.Services;

namespace BrideNex.Program.Manager.Client.Pages.PIN;

public partial class ProjectTimelineMonitoringView : ComponentBase
{
    [Inject]
    private IJSRuntime JsRuntime { get; set; } = null!;

    [Inject]
    private ISnackbar Toaster { get; set; } = null!;

    [Inject]
    private IMediator Mediatr { get; set; } = null!;

    [Inject]
    private IRefreshRequestService RefreshPage { get; set; } = null!;

    [Parameter]
    public ProjectInterestNote ProjectInterestNote { get; set; } = new();

    [Parameter]
    public Zaldetor.Model.Projects.Project Project { get; set; } = new();

    [Parameter]
    public string PmRole { get; set; } = string.Empty;

    /// <summary>
    /// OnSave validates this form, and its IsValid result decides whether anything is sent.
    /// </summary>
    private MudForm formApplicant = new();
    private ProjectTimelineFormModel.ProjectTimelineMonitoringValidator projectTimelineValidator = new();
    private ProjectTimelineFormModel projectTimeline = new();
    private bool isEditable;
    /// <summary>
    /// Set only in OnParametersSet, so it keeps its first value while isEditable is switched off
    /// and on during a save.
    /// </summary>
    private bool canSave;

    protected override void OnParametersSet()
    {
        // Rebuilt on every parameter set, so any unsaved input is lost when the parent passes
        // parameters again.
        projectTimeline = new ProjectTimelineFormModel(ProjectInterestNote.ProjectTimeline);

        // Case-sensitive checks: status "approved" gives false for any role, role "reviewer" gives
        // false for any status, and every other pair gives true.
        isEditable = ProjectInterestNote.Status != "approved" && !(PmRole == "reviewer");
        canSave = isEditable;
    }

    private async Task OnSave()
    {
        await formApplicant.Validate();
        if (formApplicant.IsValid)
        {
            // Locks the form while the requests are in flight.
            isEditable = false;
            await JsRuntime.InvokeVoidAsync("ScrollToTop");
            // Replaces the note's timeline with a new entity, so the two assignments below change
            // the values that are sent.
            ProjectInterestNote.ProjectTimeline = projectTimeline.ToDbEntity();
            ProjectInterestNote.ProjectTimeline.MonitoringStatus = "approved";
            ProjectInterestNote.ProjectTimeline.UpdatedAt = DateTime.UtcNow.ToUnixTimestamp();
            try
            {
                // The tasks are collected so they can run at the same time and be awaited
                // together.
                var tasks = new List<Task<BrideNex.Shared.Responses.Base.DataCommandClientResponse<BrideNex.Shared.Responses.Base.ApiResponseDto>>>();
                // Only this command sets IsResetProjectContract; in each command the Data key
                // names the value's type for its section path.
                tasks.Add(Mediatr.Send(new EditPinRequestCommand
                {
                    Id = ProjectInterestNote.Id,
                    PartitionId = ProjectInterestNote.ProjectId,
                    Data = new KeyValuePair<string, object>("long", ProjectInterestNote.ProjectTimeline.BaselineMeasurementDate),
                    Section = "projectTimeline/baselineMeasurementDate",
                    IsResetProjectContract = true,
                }));

                tasks.Add(Mediatr.Send(new EditPinRequestCommand
                {
                    Id = ProjectInterestNote.Id,
                    PartitionId = ProjectInterestNote.ProjectId,
                    Data = new KeyValuePair<string, object>("long", ProjectInterestNote.ProjectTimeline.FirstPeriodMeasurementDate),
                    Section = "projectTimeline/firstPeriodMeasurementDate"
                }));

                tasks.Add(Mediatr.Send(new EditPinRequestCommand
                {
                    Id = ProjectInterestNote.Id,
                    PartitionId = ProjectInterestNote.ProjectId,
                    Data = new KeyValuePair<string, object>("int", ProjectInterestNote.ProjectTimeline.MonitoringFrequency),
                    Section = "projectTimeline/monitoringFrequency"
                }));

                tasks.Add(Mediatr.Send(new EditPinRequestCommand
                {
                    Id = ProjectInterestNote.Id,
                    PartitionId = ProjectInterestNote.ProjectId,
                    Data = new KeyValuePair<string, object>("long", ProjectInterestNote.ProjectTimeline.FirstMonitoringDate),
                    Section = "projectTimeline/firstMonitoringDate"
                }));

                tasks.Add(Mediatr.Send(new EditPinRequestCommand
                {
                    Id = ProjectInterestNote.Id,
                    PartitionId = ProjectInterestNote.ProjectId,
                    Data = new KeyValuePair<string, object>("string", ProjectInterestNote.ProjectTimeline.MonitoringStatus),
                    Section = "projectTimeline/monitoringStatus"
                }));

                tasks.Add(Mediatr.Send(new EditPinRequestCommand
                {
                    Id = ProjectInterestNote.Id,
                    PartitionId = ProjectInterestNote.ProjectId,
                    Data = new KeyValuePair<string, object>("long", ProjectInterestNote.ProjectTimeline.UpdatedAt),
                    Section = "projectTimeline/updatedAt"
                }));

                // A faulted task makes WhenAll throw into the catch. Otherwise, any response whose
                // Data.IsSuccess is false throws the generic message. Commands that succeeded are
                // not undone.
                await Task.WhenAll(tasks);
                if (tasks.Any(x => !x.Result.Data.IsSuccess))
                    throw new Exception("We were unable to process your submission. Please, try later.");

                Toaster.Add("Your changes were submitted.", Severity.Success);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // Shows the same message as the thrown exception, so users see one error text for
                // every kind of failure.
                Toaster.Add("We were unable to process your submission. Please, try later.", Severity.Error);
            }
            // Runs after both success and failure, and it checks only the status, not PmRole.
            isEditable = ProjectInterestNote.Status != "approved";
            // Asks for a page refresh whatever the outcome.
            RefreshPage.CallRequestRefresh();
        }
    }
}
