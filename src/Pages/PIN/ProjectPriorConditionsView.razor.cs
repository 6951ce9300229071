/*
 * Code-behind for a Blazor component that shows a project interest note's prior-conditions
 * section. It lets a permitted user approve that section and download its proof documents as a
 * zip. Each time parameters are set, it rebuilds the form model from the note and recomputes
 * whether approval is allowed. Approval changes the note in place, sends an edit command through
 * MediatR, reports the outcome in a snackbar and then requests a page refresh.
 */
using System;
using System.Threading.Tasks;
using BlazorDownloadFile;
using Zaldetor.CosmosDB.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using Severity = MudBlazor.Severity;
using Zaldetor.Model.Projects;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.PIN.Model;
using BrideNex.Commons.Client.Services;
using BrideNex.Shared;
using BrideNex.Shared.Responses;
using MediatR;
using FluentValidation;
using Zaldetor.Model.Projects.PIN;

namespace BrideNex.Program.Manager.Client.Pages.PIN;

public partial class ProjectPriorConditionsView
{
    [Inject] private IBlazorDownloadFileService DownloadFileService { get; set; } = null!;
    [Inject] private IJSRuntime JsRuntime { get; set; } = null!;
    [Inject] private ISnackbar Toaster { get; set; } = null!;
    [Inject] private IMediator Mediatr { get; set; } = null!;
    [Inject] private IRefreshRequestService RefreshPage { get; set; } = null!;

    [Parameter] public ProjectInterestNote ProjectInterestNote { get; set; } = new();
    [Parameter] public Project Project { get; set; } = new();
    [Parameter] public string PmRole { get; set; } = string.Empty;

    private ProjectPriorConditionsFormModel.ProjectPriorConditionsValidator projectPriorConditionsValidator = new();
    private bool canApprove;

    private ProjectPriorConditionsFormModel projectPriorConditions = new();

    protected override async Task OnParametersSetAsync()
    {
        // Rebuilding here keeps the form in step with the latest note whenever the parent passes
        // new parameters.
        projectPriorConditions = new ProjectPriorConditionsFormModel(ProjectInterestNote.ProjectPriorConditions);

        var validation = await projectPriorConditionsValidator.ValidateAsync(projectPriorConditions);
        // All three conditions must hold: the form is valid, the status is exactly "pending", and
        // the role is not "reviewer". For example, a valid pending section viewed with PmRole
        // "reviewer" gives false.
        canApprove = validation.IsValid && ProjectInterestNote.ProjectPriorConditions.Status == "pending" &&
                     PmRole != "reviewer";
    }

    // PM
    private async Task OnApprove()
    {
        await JsRuntime.InvokeVoidAsync("ScrollToTop");
        // Status and timestamp are set on the shared note before sending, so the local object
        // keeps "approved" even if the send fails.
        ProjectInterestNote.ProjectPriorConditions.Status = "approved";
        ProjectInterestNote.ProjectPriorConditions.UpdatedAt = DateTime.UtcNow.ToUnixTimestamp();

        try
        {
            var result = await Mediatr.Send(new EditPinRequestCommand
            {
                Id = ProjectInterestNote.Id,
                PartitionId = ProjectInterestNote.ProjectId,
                Data = new("ProjectPriorConditions", ProjectInterestNote.ProjectPriorConditions),
                Section = "projectPriorConditions"
            });

            if (!result.Data.IsSuccess)
            {
                // The unsuccessful result is thrown so it ends in the same catch block and error
                // toast. This message only reaches the console.
                throw new Exception("We were unable to process your submission. Please, try later.");
            }

            Toaster.Add("The section was approved.", Severity.Success);
        }
        catch (Exception error)
        {
            Console.WriteLine(error);
            Toaster.Add("The server was unable to process this request. Please, try later.", Severity.Error);
        }

        // Runs after both success and failure.
        RefreshPage.CallRequestRefresh();
    }


    // Common
    private async Task OnDownloadDocument()
    {
        // The path comes from the form model, which OnParametersSetAsync builds from the note.
        var result = await Mediatr.Send(new GetFileContentRequestCommand
        {
            Path = projectPriorConditions.ProofDocumentsPath
        });

        if (result.Data.IsSuccess)
        {
            // The file name is the project's entity name plus a fixed suffix, and the size is
            // capped by FileMaxSizes.MB40.
            await DownloadFileService.DownloadFile(Project.TitleComponents.Entity + " - Proof Document.zip",
                result.Data.Content, FileMaxSizes.MB40, "application/zip");
        }
        else
        {
            Toaster.Add("Failed to download file. Please, try again later.", Severity.Error);
        }
    }
}
