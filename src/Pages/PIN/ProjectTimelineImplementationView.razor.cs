/*
 * Edits and approves the implementation part of a project interest note's timeline in a Blazor
 * component whose render tree is built by hand. Each time parameters arrive, the stored timeline
 * is copied into a form model. The model is bound to a MudForm that shows the last-updated time
 * and the implementation form, plus a Save / Approve button unless the role is "reviewer".
 * Approving validates the captured form and writes the model back onto the note as approved and
 * timestamped. It then sends one edit command through MediatR, shows a toast and asks the page to
 * refresh.
 */
using Zaldetor.CosmosDB.Extensions;
using Zaldetor.Model.Projects.PIN;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.PIN;
using BrideNex.Commons.Client.Forms.Projects.PIN.Model;
using BrideNex.Commons.Client.Input;
using BrideNex.Commons.Client.Services;
using BrideNex.Commons.Client.Shared.Misc;
using BrideNex.Shared.Responses.Base;
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;
using Severity = MudBlazor.Severity;

namespace BrideNex.Program.Manager.Client.Pages.PIN;

public class ProjectTimelineImplementationView : ComponentBase
{
    [Inject] private IJSRuntime JsRuntime { get; set; } = null!;
    [Inject] private ISnackbar Toaster { get; set; } = null!;
    [Inject] private IMediator Mediatr { get; set; } = null!;
    [Inject] private IRefreshRequestService RefreshPage { get; set; } = null!;

    [Parameter] public ProjectInterestNote ProjectInterestNote { get; set; } = new();
    [Parameter] public Zaldetor.Model.Projects.Project Project { get; set; } = new();

    [Parameter] public string PmRole { get; set; } = string.Empty;
    
    /// <summary>
    /// Its ValidateValue is handed to MudForm as the per-field validation function.
    /// </summary>
    private ProjectTimelineFormModel.ProjectTimelineImplementationValidator projectTimelineValidator = new();
    /// <summary>
    /// Rebuilt on every parameter set, so edits not yet saved are lost when the parent passes
    /// parameters again.
    /// </summary>
    private ProjectTimelineFormModel projectTimeline = new();
    
    private bool isEditable;
    /// <summary>
    /// Overwritten by the component reference captured during rendering, so it points at the
    /// rendered form only after the first render.
    /// </summary>
    private MudForm formApplicant = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudItem>(0);
        builder.AddAttribute(1, "lg", 12);
        builder.AddAttribute(2, "Class", "updatedate-tr-sticky mb-5");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(itemContent =>
        {
            itemContent.OpenComponent<LastUpdatedTime>(4);
            itemContent.AddAttribute(5, "UpdatedAt", ProjectInterestNote.ProjectTimeline.UpdatedAt);
            itemContent.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(6, "\r\n\r\n");

        builder.OpenComponent<MudForm>(7);
        builder.AddAttribute(8, "Model", projectTimeline);
        builder.AddAttribute(9, "Validation", projectTimelineValidator.ValidateValue);
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(formContent =>
        {
            formContent.OpenComponent<ProjectTimelineImplementationForm>(11);
            formContent.AddAttribute(12, "ProjectTimelineInput", projectTimeline);
            formContent.AddAttribute(13, "ShowEditInfoText", true);
            formContent.AddAttribute(14, "Status", ProjectInterestNote.ProjectTimeline.ImplementationStatus);
            // The same flag also decides below whether the approve button is rendered at all.
            formContent.AddAttribute(15, "IsEditable", isEditable);
            formContent.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(26, component => formApplicant = (MudForm)component);
        builder.CloseComponent();
        builder.AddMarkupContent(16, "\r\n\r\n");

        // Read-only viewers get the form without any save control.
        if (!isEditable)
        {
            return;
        }

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "mt-10");
        builder.OpenComponent<LoadingButton>(19);
        builder.AddAttribute(20, "ButtonType", ButtonType.Button);
        builder.AddAttribute(21, "Variant", Variant.Filled);
        builder.AddAttribute(22, "Color", Color.Primary);
        // The string argument of the callback is ignored; the click only starts OnApprove.
        builder.AddAttribute(23, "OnClick", EventCallback.Factory.Create<string>(this, async () => await OnApprove()));
        builder.AddAttribute(24, "Text", "Save / Approve");
        builder.AddAttribute(25, "LoadingText", "Saving");
        builder.CloseComponent();
        builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        projectTimeline = new ProjectTimelineFormModel(ProjectInterestNote.ProjectTimeline);
        // The returned validation result is not kept.
        await projectTimelineValidator.ValidateAsync(projectTimeline);
        
        // Case-sensitive: only exactly "reviewer" is read-only, so an empty role is editable.
        isEditable = ! (PmRole == "reviewer");
    }
    
    
    private async Task OnApprove()
    {
        // IsValid reflects the field validators run by Validate, so it must be read after the
        // await.
        await formApplicant.Validate();
        if (!formApplicant.IsValid)
        {
            return;
        }

        await JsRuntime.InvokeVoidAsync("ScrollToTop");
        
        // Status and timestamp are set after ToDbEntity so they override whatever the model
        // carried.
        ProjectInterestNote.ProjectTimeline = projectTimeline.ToDbEntity();
        ProjectInterestNote.ProjectTimeline.ImplementationStatus = "approved";
        ProjectInterestNote.ProjectTimeline.UpdatedAt = DateTime.UtcNow.ToUnixTimestamp();
        
        try
        {
            var tasks = new List<Task<DataCommandClientResponse<ApiResponseDto>>>();

            // Only the timeline property is sent, keyed by its property name, with the note's
            // ProjectId as partition.
            tasks.Add(Mediatr.Send(new EditPinRequestCommand
            {
                Id = ProjectInterestNote.Id,
                PartitionId = ProjectInterestNote.ProjectId,
                Data = new KeyValuePair<string, object>(nameof(ProjectInterestNote.ProjectTimeline), ProjectInterestNote.ProjectTimeline),
                Section = "projectTimeline"
            }));
            
            await Task.WhenAll(tasks);

            // Any unsuccessful response is turned into an exception so it reaches the same error
            // toast as transport failures.
            if (tasks.Any(x => !x.Result.Data.IsSuccess))
            {
                throw new Exception("We were unable to process your submission. Please, try later.");
            }

            Toaster.Add("The section was approved.", Severity.Success);
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            Toaster.Add("The server was unable to process this request. Please, try later.", Severity.Error);
        }
        
        // Reached after both success and failure, but not when validation stopped the method
        // early.
        RefreshPage.CallRequestRefresh();
    }
}
