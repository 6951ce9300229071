/*
 * Drives a Blazor component for the project manager section of a project interest note. It lets a
 * user who is not a reviewer approve the section and lets them download the manager's government
 * ID. Each time parameters arrive, it rebuilds a party-information form model, which sets whether
 * approval is allowed and supplies the file path for the download. Approving marks the section
 * approved and sends an edit command through the mediator. It then shows the result in a snackbar
 * and asks the page to refresh.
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
using BrideNex.Shared;
using BrideNex.Shared.Responses;
using BrideNex.Shared.Responses.Base;

namespace BrideNex.Program.Manager.Client.Pages.PIN;

public partial class ProjectManagerView
{
  private ProjectPartyInformationFormModel.ProjectPartyInformationFluentValidator projectPartyInformationFluentValidator = new ProjectPartyInformationFormModel.ProjectPartyInformationFluentValidator();

  [Inject] private IBlazorDownloadFileService DownloadFileService { get; set; }
  [Inject] private IJSRuntime JsRuntime { get; set; }
  [Inject] private ISnackbar Toaster { get; set; }
  [Inject] private IRefreshRequestService RefreshPage { get; set; }
  [Inject] private IMediator Mediatr { get; set; }

  [Parameter] public ProjectInterestNote ProjectInterestNote { get; set; } = new ProjectInterestNote();
  [Parameter] public Project Project { get; set; } = new Project();
  [Parameter] public string PmRole { get; set; } = string.Empty;

  private ProjectPartyInformationFormModel projectManager = new ProjectPartyInformationFormModel();

  private bool canApprove;

  protected override async Task OnParametersSetAsync()
  {
    projectManager = new ProjectPartyInformationFormModel(ProjectInterestNote.ProjectManager);

    var validation = await projectPartyInformationFluentValidator.ValidateAsync(projectManager);
    // Unlike the location check, an empty section can be approved even when validation fails. For
    // example, an Empty model with status "pending" and PmRole "manager" gives true.
    canApprove = (validation.IsValid || projectManager.Empty) && ProjectInterestNote.ProjectManager.Status == "pending" && PmRole != "reviewer";
  }

  private async Task OnApprove()
  {
    await JsRuntime.InvokeVoidAsync("ScrollToTop");

    // The note is changed in place before sending, so the new status and timestamp remain locally
    // even if the server rejects the update.
    ProjectInterestNote.ProjectManager.Status = "approved";
    ProjectInterestNote.ProjectManager.UpdatedAt = DateTime.UtcNow.ToUnixTimestamp();
    
    try
    {
      var response = await Mediatr.Send(new EditPinRequestCommand()
      {
        Id = ProjectInterestNote.Id,
        PartitionId = ProjectInterestNote.ProjectId,
        Data = new KeyValuePair<string, object>("ProjectPartyInformation",
          ProjectInterestNote.ProjectManager),
        Section = "projectManager"
      });

      if (!response.Data.IsSuccess)
      {
        // Throwing routes an unsuccessful response into the catch below, so the user sees one
        // error toast for every kind of failure.
        throw new Exception("We were unable to process your submission. Please, try later.");
      }
      Toaster.Add("The section was approved.", Severity.Success);
    }
    catch (Exception e)
    {
      Console.WriteLine(e);
      Toaster.Add("The server was unable to process this request. Please, try later.", Severity.Error);
    }
    
    // This runs whether approval succeeded or not, so the page always reloads its data.
    RefreshPage.CallRequestRefresh();
  }

  private async Task OnDownloadGovernmentalId()
  {
    // The path comes from the form model built in OnParametersSetAsync, so it reflects the latest
    // parameters.
    var response = await Mediatr.Send(new GetFileContentRequestCommand()
    {
      Path = projectManager.GovernmentIdPath
    });

    if (response.Data.IsSuccess)
    {
      // The file name is built from the project entity. For example, "North Yard" gives "North
      // Yard - Project Manager Government Id.pdf", sent as PDF with the 40 MB size constant.
      await DownloadFileService.DownloadFile(Project.TitleComponents.Entity + " - Project Manager Government Id.pdf",
        response.Data.Content, FileMaxSizes.MB40, "application/pdf");
    }
    else
    {
      Toaster.Add("Failed to download file. Please, try again later.", Severity.Error);
    }
  }
}
