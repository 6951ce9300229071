/*
 * Shows and approves a project's party list on an interest note. Each time parameters change, it
 * rebuilds a form model from the note's parties, validates it and decides whether approval is
 * allowed. Approving marks the parties approved with a Unix timestamp, sends an edit command
 * through MediatR, shows the outcome in a snackbar and requests a page refresh. Downloading a
 * governmental ID fetches file content by path and hands it to the browser as a PDF.
 */
using BlazorDownloadFile;
using Zaldetor.Model.Projects;
using Zaldetor.Model.Projects.PIN;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.PIN.Model;
using BrideNex.Commons.Client.Forms.Projects.PIN;
using BrideNex.Shared.Responses.Base;
using BrideNex.Shared.Responses;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using BrideNex.Commons.Client.Services;
using BrideNex.Shared;
using Zaldetor.CosmosDB.Extensions;

namespace BrideNex.Program.Manager.Client.Pages.PIN;

public partial class ProjectPartiesView
{
    [Inject] private IBlazorDownloadFileService DownloadFileService { get; set; } = null!;
    [Inject] private IJSRuntime JsRuntime { get; set; } = null!;
    [Inject] private ISnackbar Toaster { get; set; } = null!;
    [Inject] private IMediator Mediatr { get; set; } = null!;
    [Inject] private IRefreshRequestService RefreshPage { get; set; } = null!;
    [Parameter] public ProjectInterestNote ProjectInterestNote { get; set; } = new();
    [Parameter] public Project Project { get; set; } = new();
    [Parameter] public string PmRole { get; set; } = string.Empty;

    private ProjectPartiesListFormModel.ProjectPartiesListFluentValidator projectPartyValidator = new();
    private ProjectPartiesListFormModel parties = new();
    private bool canApprove = false;

    protected override async Task OnParametersSetAsync()
    {
        parties = new ProjectPartiesListFormModel(ProjectInterestNote.ProjectParties);

        var validation = await projectPartyValidator.ValidateAsync(parties);

        // Approval needs all three conditions: the party list passes validation, its status is
        // exactly "pending", and the role is anything other than "reviewer", including an empty
        // role.
        canApprove = validation.IsValid && ProjectInterestNote.ProjectParties.Status == "pending" && PmRole != "reviewer";
    }

    private async Task OnApprove()
    {
        await JsRuntime.InvokeVoidAsync("ScrollToTop");
        // The status and timestamp change the bound note before the save, and the catch block does
        // not undo them.
        ProjectInterestNote.ProjectParties.Status = "approved";
        ProjectInterestNote.ProjectParties.UpdatedAt = DateTime.UtcNow.ToUnixTimestamp();

        try
        {
            EditPinRequestCommand command = new()
            {
                Id = ProjectInterestNote.Id,
                PartitionId = ProjectInterestNote.ProjectId,
                Data = new KeyValuePair<string, object>("ProjectPartiesList", ProjectInterestNote.ProjectParties),
                Section = "projectParties"
            };

            var response = await Mediatr.Send(command);

            // A failed result becomes an exception so the catch below shows a single generic error
            // toast; this message only reaches the console.
            if (response.Data.IsSuccess is false)
            {
                throw new Exception("We were unable to process your submission. Please, try later.");
            }

            Toaster.Add("The section was approved.", Severity.Success);
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            Toaster.Add("The server was unable to process this request. Please, try later.",
                Severity.Error);
        }

        // This sits outside the try, so the refresh is requested after both success and failure.
        RefreshPage.CallRequestRefresh();
    }

    private async Task OnDownloadGovernmentalId(string filePath)
    {
        var fileResponse = await Mediatr.Send(new GetFileContentRequestCommand()
        {
            Path = filePath
        });
        if (fileResponse.Data.IsSuccess)
        {
            // The file name comes only from the entity title, so every ID downloaded for one
            // project gets the same name.
            await DownloadFileService.DownloadFile(
                Project.TitleComponents.Entity +
                " - Project Party Government Id.pdf",
                fileResponse.Data.Content!, BrideNex.Shared.FileMaxSizes.MB40,
                "application/pdf");
        }
        else
        {
            Toaster.Add("Failed to download file. Please, try again later.", Severity.Error);
        }
    }
}
