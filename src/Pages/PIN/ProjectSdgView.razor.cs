/*
 * Edits the SDG selection of a project interest note and submits it. OnParametersSet rebuilds the
 * form model from the note whenever parameters are set, and works out whether editing is allowed.
 * OnSave needs at least one selected goal and a valid form. It then maps the model back onto the
 * note, marks it approved and sends an edit command through MediatR. A snackbar reports the
 * outcome, and a page refresh is requested afterwards.
 */
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using Zaldetor.CosmosDB.Extensions;
using Zaldetor.Model.Projects;
using Zaldetor.Model.Projects.PIN;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.PIN;
using BrideNex.Commons.Client.Forms.Projects.PIN.Model;
using BrideNex.Commons.Client.Services;
using BrideNex.Shared.Responses.Base;

namespace BrideNex.Program.Manager.Client.Pages.PIN;

public partial class ProjectSdgView
{
    [Parameter]
    public ProjectInterestNote ProjectInterestNote { get; set; } = new();

    [Parameter]
    public Project Project { get; set; } = new();

    [Parameter]
    public string PmRole { get; set; } = string.Empty;

    [Inject]
    private IJSRuntime JsRuntime { get; set; } = default!;

    [Inject]
    private ISnackbar Toaster { get; set; } = default!;

    [Inject]
    private IMediator Mediatr { get; set; } = default!;

    [Inject]
    private IRefreshRequestService RefreshPage { get; set; } = null!;

    private MudForm formApplicant = new MudForm();

    private ProjectSdgFormModel.ProjectSdgFluentValidator projectSdgFluentValidator = new ProjectSdgFormModel.ProjectSdgFluentValidator();

    private ProjectSdgFormModel projectEstimatedSdg = new ProjectSdgFormModel();

    private bool sdgError = false;

    private bool isEditable = false;

    private bool canSave = false;

    protected override void OnParametersSet()
    {
        // Rebuilding here discards any unsaved form edits each time the parent passes parameters
        // again.
        projectEstimatedSdg = new(ProjectInterestNote.ProjectSdg);
        // Editing is blocked once the note is approved or when the role is "reviewer". canSave
        // simply mirrors this.
        isEditable = ProjectInterestNote.Status != "approved" && PmRole != "reviewer";
        canSave = isEditable;
    }

    public async Task OnSave()
    {
        // With zero selected goals, sdgError becomes true and the save is skipped. Validation
        // below still runs, so other field errors show too.
        if (projectEstimatedSdg.Sdg.ToList().Where(c => c.IsSelected).ToList().Count() == 0)
        {
            sdgError = true;
        }
        else
        {
            sdgError = false;
        }

        // Re-renders so the SDG error state is visible before awaiting form validation.
        StateHasChanged();

        await formApplicant.Validate();

        if (!sdgError && formApplicant.IsValid)
        {
            await JsRuntime.InvokeVoidAsync("ScrollToTop");

            // Map form model -> database entity
            ProjectInterestNote.ProjectSdg = projectEstimatedSdg.ToDbEntity();
            ProjectInterestNote.ProjectSdg.Status = "approved";
            ProjectInterestNote.ProjectSdg.UpdatedAt = DateTime.UtcNow.ToUnixTimestamp();

            try
            {
                var response = await Mediatr.Send(new EditPinRequestCommand
                {
                    Id = ProjectInterestNote.Id,
                    PartitionId = ProjectInterestNote.ProjectId,
                    Data = new("ProjectSdg", ProjectInterestNote.ProjectSdg),
                    Section = "projectSdg",
                    IsResetProjectContract = true
                });

                // A non-success result is turned into an exception, so it reaches the same error
                // toast as a failed call.
                if (!response.Data.IsSuccess)
                {
                    throw new Exception("We were unable to process your submission. Please, try later.");
                }

                Toaster.Add("Your changes were submitted.", MudBlazor.Severity.Success);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);

                Toaster.Add("We were unable to process your submission. Please, try later.", MudBlazor.Severity.Error);
            }

            // This sits outside the try, so the refresh is requested after both success and
            // failure.
            RefreshPage.CallRequestRefresh();
        }
    }
}
