/*
 * Drives a Blazor component that shows the location section of a project interest note and lets a
 * user who is not a reviewer approve it. Each time parameters arrive, it rebuilds a form model
 * from the note's location and validates it to decide whether approval is offered. Approving marks
 * the section approved, sends an edit command through the mediator, reports the outcome in a
 * snackbar and asks the page to refresh.
 */
using BlazorDownloadFile;
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using Severity = MudBlazor.Severity;
using Zaldetor.CosmosDB.Extensions;
using Zaldetor.Model.Projects;
using Zaldetor.Model.Projects.PIN;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.InfoBoxes;
using BrideNex.Commons.Client.Forms.Projects.PIN;
using BrideNex.Commons.Client.Forms.Projects.PIN.Constants;
using BrideNex.Commons.Client.Forms.Projects.PIN.Model;
using BrideNex.Commons.Client.Input;
using BrideNex.Commons.Client.Services;
using BrideNex.Commons.Client.Shared.Misc;
using BrideNex.Shared.Responses.Base;

namespace BrideNex.Program.Manager.Client.Pages.PIN;

public partial class ProjectLocationView
{
  private ProjectLocationFormModel.ProjectLocationFluentValidator projectLocationValidator = new ProjectLocationFormModel.ProjectLocationFluentValidator();

  [Inject] private IJSRuntime JsRuntime { get; set; }
  [Inject] private ISnackbar Toaster { get; set; }
  [Inject] private IRefreshRequestService RefreshPage { get; set; }
  [Inject] private IMediator Mediatr { get; set; }

  [Parameter] public ProjectInterestNote ProjectInterestNote { get; set; } = new ProjectInterestNote();
  [Parameter] public Project Project { get; set; } = new Project();
  [Parameter] public string PmRole { get; set; } = string.Empty;

  private ProjectLocationFormModel projectLocation = new ProjectLocationFormModel();

  private bool canApprove;

  protected override async Task OnParametersSetAsync()
  {
    // The model is rebuilt on every parameter change, so validation always runs against the note
    // most recently passed in.
    projectLocation = new ProjectLocationFormModel(ProjectInterestNote.ProjectLocation);

    var validation = await projectLocationValidator.ValidateAsync(projectLocation);
    // All three conditions must hold, and the string comparisons are exact. For example, a valid
    // location with status "pending" still gives false when PmRole is "reviewer".
    canApprove = validation.IsValid && ProjectInterestNote.ProjectLocation.Status == "pending" && PmRole != "reviewer";
  }

  private async Task OnApprove()
  {
    await JsRuntime.InvokeVoidAsync("ScrollToTop");

    // The note object is changed in place before the request is sent, so these values stay changed
    // locally even if the request fails.
    ProjectInterestNote.ProjectLocation.Status = "approved";
    ProjectInterestNote.ProjectLocation.UpdatedAt = DateTime.UtcNow.ToUnixTimestamp();
    
    try
    {
      var response = await Mediatr.Send(new EditPinRequestCommand()
      {
        Id = ProjectInterestNote.Id,
        PartitionId = ProjectInterestNote.ProjectId,
        Data = new KeyValuePair<string, object>("ProjectLocation",
          ProjectInterestNote.ProjectLocation),
        Section = "projectLocation"
      });

      if (!response.Data.IsSuccess)
      {
        // Throwing here sends an unsuccessful response to the same catch as transport errors, so
        // both produce one error toast.
        throw new Exception("We were unable to process your submission. Please, try later.");
      }
      Toaster.Add("The section was approved.", Severity.Success);
    }
    catch (Exception e)
    {
      Console.WriteLine(e);
      Toaster.Add("The server was unable to process this request. Please, try later.", Severity.Error);
    }
    
    // This runs after both success and failure, so the page refreshes either way.
    RefreshPage.CallRequestRefresh();
  }
}
