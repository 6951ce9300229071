/*
 * Shows a project interest note's regulation section: it lets a user approve it and download its
 * summary PDF. Each time parameters arrive, the form model is rebuilt from the note and validated
 * to decide whether approval is offered. Approval changes the note's regulation in place, sends it
 * through MediatR, shows a toast and then asks the page to refresh. The download fetches the file
 * content through MediatR and hands it to the browser.
 */
using BlazorDownloadFile;
using Zaldetor.CosmosDB.Extensions;
using Zaldetor.Model.Projects;
using Zaldetor.Model.Projects.PIN;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.PIN;
using BrideNex.Commons.Client.Forms.Projects.PIN.Model;
using BrideNex.Commons.Client.Services;
using BrideNex.Shared;
using BrideNex.Shared.Responses;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using Severity = MudBlazor.Severity;

namespace BrideNex.Program.Manager.Client.Pages.PIN;
public partial class ProjectRegulationView
{
    [Inject]
    private IBlazorDownloadFileService DownloadFileService { get; set; }
    [Inject]
    private IJSRuntime JsRuntime { get; set; }
    [Inject]
    private ISnackbar Toaster { get; set; }
    [Inject]
    private IMediator Mediatr { get; set; }
    [Inject]
    private IRefreshRequestService RefreshPage { get; set; }

    [Parameter]
    public ProjectInterestNote ProjectInterestNote { get; set; } = new();

    [Parameter]
    public Project Project { get; set; } = new();

    [Parameter]
    public string PmRole { get; set; } = string.Empty;
    /// <summary>
    /// Checks the regulation form model; its result gates approval.
    /// </summary>
    ProjectRegulationFormModel.ProjectRegulationValidator projectRegulationValidator = new();
    private ProjectRegulationFormModel projectRegulation = new();

    /// <summary>
    /// True only when validation passes, the status is "pending" and the role is not "reviewer".
    /// </summary>
    private bool canApprove = false;

    protected override async Task OnParametersSetAsync()
    {
        // Rebuilt on every parameter change so validation and the download path follow the current
        // note.
        projectRegulation = new ProjectRegulationFormModel(ProjectInterestNote.ProjectRegulation);
        var validation = await projectRegulationValidator.ValidateAsync(projectRegulation);
        // For example, a valid form with status "approved" gives false, so approval is not offered
        // again.
        canApprove = validation.IsValid && ProjectInterestNote.ProjectRegulation.Status == "pending" && PmRole != "reviewer";
    }
    private async Task OnApprove()
    {
        await JsRuntime.InvokeVoidAsync("ScrollToTop");
        // Changes the note passed in as a parameter, before the save result is known.
        ProjectInterestNote.ProjectRegulation.Status = "approved";
        ProjectInterestNote.ProjectRegulation.UpdatedAt = DateTime.UtcNow.ToUnixTimestamp();
        try
        {
            var res = await Mediatr.Send(new EditPinRequestCommand
            {
                Id = ProjectInterestNote.Id,
                PartitionId = ProjectInterestNote.ProjectId,
                Data = new KeyValuePair<string, object>("ProjectRegulation", ProjectInterestNote.ProjectRegulation),
                Section = "projectRegulation"
            });
            // A failed response is thrown so it reaches the same catch; the user sees the generic
            // error toast, not this message.
            if (!res.Data.IsSuccess)
            {
                throw new Exception("We were unable to process your submission. Please, try later.");
            }
            Toaster.Add("The section was approved.", Severity.Success); ;
        }
        catch (Exception err)
        {
            Console.WriteLine(err);
            Toaster.Add("The server was unable to process this request. Please, try later.", Severity.Error); ;
        }
        // Runs after success or failure alike.
        RefreshPage.CallRequestRefresh();
    }
    private async Task OnDownloadRegulationSummary()
    {
        var response = await Mediatr.Send(new GetFileContentRequestCommand()
        {
            Path = projectRegulation.SummaryFilePath
        });
        if (response.Data.IsSuccess)
        {
            // The browser file name starts with the project's entity title; the content is sent
            // with a 40 MB size limit.
            await DownloadFileService.DownloadFile($"{Project.TitleComponents.Entity} - Regulation Summary Government Id.pdf", response.Data.Content, FileMaxSizes.MB40, "application/pdf");
        }
        else
        {
            Toaster.Add("Failed to download file. Please, try again later.", Severity.Error); ;
        }
    }
}
