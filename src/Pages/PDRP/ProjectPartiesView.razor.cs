/*
 * Shows the project-parties section of a design review plan and lets the user approve it or
 * download a party's identification PDF. Each time parameters arrive, the section is wrapped in a
 * form model and validated to decide whether approval is allowed. Approving marks the section
 * approved with a UTC Unix timestamp and sends the whole section to the server through MediatR.
 * The outcome is reported in a snackbar, and then the page is asked to refresh. Downloads fetch
 * the file bytes through MediatR and hand them to the browser download service.
 */
using BlazorDownloadFile;
using Zaldetor.CosmosDB.Extensions;
using Zaldetor.Model.Projects;
using Zaldetor.Model.Projects.PDRP;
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
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using FluentValidation.Results;
using Console = System.Console;

namespace BrideNex.Program.Manager.Client.Pages.PDRP;

public partial class ProjectPartiesView : ComponentBase
{
    [Inject] private IBlazorDownloadFileService DownloadFileService { get; set; } = null!;
    [Inject] private IJSRuntime JsRuntime { get; set; } = null!;
    [Inject] private ISnackbar Toaster { get; set; } = null!;
    [Inject] private IMediator Mediatr { get; set; } = null!;
    [Inject] private IRefreshRequestService RefreshPage { get; set; } = null!;
    [Parameter] public ProjectDesignReviewPlan ProjectDesignReviewPlan { get; set; } = new();
    [Parameter] public Project Project { get; set; } = new();
    [Parameter] public string PmRole { get; set; } = string.Empty;

    /// <summary>
    /// Set only in OnParametersSetAsync, so it reflects the latest parameters and not edits made
    /// afterwards.
    /// </summary>
    private bool canApprove;
    
    private ProjectPartiesListFormModel.ProjectPartiesListFluentValidator projectPartyValidator = new();
    private ProjectPartiesListFormModel parties = new();

    protected override async Task OnParametersSetAsync()
    {
        // A fresh form model is built from the current section on every parameter set, so
        // validation never runs against a stale copy.
        parties = new(ProjectDesignReviewPlan.ProjectParties);
        ValidationResult result = await projectPartyValidator.ValidateAsync(parties);
        // All three conditions must hold: a valid form with status "pending" and role "manager"
        // gives true, but the same form with role "reviewer", or with status "approved", gives
        // false.
        canApprove = result.IsValid && ProjectDesignReviewPlan.ProjectParties.Status == "pending" && PmRole != "reviewer";
    }

    private async Task OnApprove()
    {
        await JsRuntime.InvokeVoidAsync("ScrollToTop");
        ProjectDesignReviewPlan.ProjectParties.Status = "approved";
        ProjectDesignReviewPlan.ProjectParties.UpdatedAt = DateTime.UtcNow.ToUnixTimestamp();
        try
        {
            // Addresses the plan by its Id within the ProjectPeriodId partition and sends only
            // this section, labelled ProjectPartiesList with section name projectParties.
            DataCommandClientResponse<ApiResponseDto> response = await Mediatr.Send(
                new EditPdrpRequestCommand
                {
                    Id = ProjectDesignReviewPlan!.Id,
                    PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                    Data = new("ProjectPartiesList", ProjectDesignReviewPlan.ProjectParties),
                    Section = "projectParties",
                });

            // An unsuccessful response is turned into an exception so it goes through the same
            // logging and error toast as a failed call.
            if (response.Data.IsSuccess is false)
            {
                throw new Exception("The server was unable to process this request. Please, try later.");
            }

            Toaster.Add("The section was approved.", Severity.Success);
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            Toaster.Add("The server was unable to process this request. Please, try later.", Severity.Error);
        }

        // Runs after both the success and the failure path, so the page is told to refresh either
        // way.
        RefreshPage.CallRequestRefresh();
    }
    
    /// <summary>
    /// filePath is used as the storage path. The saved name is built from the project entity:
    /// "North Dam" becomes "North Dam - Project Party Id.pdf". The download is capped at
    /// FileMaxSizes.MB40.
    /// </summary>
    private async Task OnDownloadGovernmentalId(string filePath)
    {
        DataCommandClientResponse<FileApiResponseDto> response = await Mediatr.Send(new GetFileContentRequestCommand { Path = filePath });
        
        if (response.Data.IsSuccess)
        {
            await DownloadFileService.DownloadFile(Project.TitleComponents.Entity + " - Project Party Id.pdf", response.Data.Content,
                FileMaxSizes.MB40, "application/pdf");
        }
        else
        {
            // When fetching the file fails, nothing is handed to the browser and the user sees
            // only this toast.
            Toaster.Add("Failed to download file. Please, try again later.", Severity.Error);
        }
    }
}
