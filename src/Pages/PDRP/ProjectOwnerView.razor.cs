/*
 * Shows the project owner section of a design review plan and lets a non-reviewer approve it. When
 * parameters arrive, it wraps the stored owner data in a form model and validates it, and this
 * result gates approval. Approval sets the status and timestamp on the shared plan object, sends
 * the section as a "projectOwner" edit and then asks the page to refresh. The governmental ID
 * download fetches the file content by the owner's stored path and saves it as a PDF.
 */
namespace BrideNex.Program.Manager.Client.Pages.PDRP;

using BlazorDownloadFile;
using Zaldetor.CosmosDB.Extensions;
using Zaldetor.Model.Projects.PDRP;
using Zaldetor.Model.Projects;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.PIN.Constants;
using BrideNex.Commons.Client.Forms.Projects.PIN.Model;
using BrideNex.Commons.Client.Services;
using BrideNex.Shared;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;

public partial class ProjectOwnerView
{
    [Parameter]
    public ProjectDesignReviewPlan ProjectDesignReviewPlan { get; set; } = new();

    [Parameter]
    public Project Project { get; set; } = new();

    [Parameter]
    public string PmRole { get; set; } = string.Empty;

    [Inject]
    private IBlazorDownloadFileService DownloadFileService { get; set; } = null!;

    [Inject]
    private IJSRuntime JsRuntime { get; set; } = null!;

    [Inject]
    private ISnackbar Toaster { get; set; } = null!;

    [Inject]
    private IMediator Mediatr { get; set; } = null!;

    [Inject]
    private IRefreshRequestService RefreshPage { get; set; } = null!;

    private bool canApprove;

    private ProjectPartyInformationFormModel.ProjectPartyInformationFluentValidator projectPartyInformationFluentValidator = new();

    private ProjectPartyInformationFormModel projectOwner = new();

    protected override async Task OnParametersSetAsync()
    {
        this.projectOwner = new ProjectPartyInformationFormModel(this.ProjectDesignReviewPlan.ProjectOwner);
        var validationResult = await this.projectPartyInformationFluentValidator.ValidateAsync(this.projectOwner);
        // All three conditions must hold: the owner data validates, the status is exactly
        // "pending", and the role is not "reviewer"; an already approved section therefore shows
        // no approve action.
        this.canApprove = validationResult.IsValid && this.ProjectDesignReviewPlan.ProjectOwner.Status == "pending" && this.PmRole != "reviewer";
    }

    private async Task OnApprove()
    {
        await this.JsRuntime.InvokeVoidAsync("ScrollToTop");
        // The status and timestamp are set on the parameter object before the request is sent, and
        // the catch below only logs and toasts.
        this.ProjectDesignReviewPlan.ProjectOwner.Status = "approved";
        this.ProjectDesignReviewPlan.ProjectOwner.UpdatedAt = DateTime.UtcNow.ToUnixTimestamp();

        try
        {
            var apiResponse = await this.Mediatr.Send(
                new EditPdrpRequestCommand
                {
                    Id = this.ProjectDesignReviewPlan.Id,
                    PartitionId = this.ProjectDesignReviewPlan.ProjectPeriodId,
                    Data = new KeyValuePair<string, object>("ProjectPartyInformation", this.ProjectDesignReviewPlan.ProjectOwner),
                    Section = "projectOwner",
                });

            // A failed response is turned into an exception so that it shares one error toast with
            // a thrown error.
            if (!apiResponse.Data.IsSuccess)
            {
                throw new Exception("The server was unable to process this request. Please, try later.");
            }

            this.Toaster.Add("The section was approved.", Severity.Success);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
            this.Toaster.Add("The server was unable to process this request. Please, try later.", Severity.Error);
        }

        // The refresh runs after both success and failure.
        this.RefreshPage.CallRequestRefresh();
    }

    private async Task OnDownloadGovernmentalId()
    {
        var response = await this.Mediatr.Send(new GetFileContentRequestCommand { Path = this.projectOwner.GovernmentIdPath });

        if (response.Data.IsSuccess)
        {
            // The file name comes from the project's entity title; for example, "North Farm" gives
            // "North Farm - Project Owner Id.pdf", capped by the 40 MB limit constant.
            await this.DownloadFileService.DownloadFile($"{this.Project.TitleComponents.Entity} - Project Owner Id.pdf", response.Data.Content, FileMaxSizes.MB40, "application/pdf", null);
        }
        else
        {
            this.Toaster.Add("Failed to download file. Please, try again later.", Severity.Error);
        }
    }
}
