/*
 * Lets a project manager review and approve the managing-data-quality section of a design review
 * plan. When parameters arrive, it copies the stored section into the form model and sets
 * editability from the role. On approve, it uploads a newly picked records file through a
 * snapshot-saving command and restores the snapshots if the upload fails. It then validates the
 * form, writes the section and a bumped minor version as two concurrent edits, and records a
 * change history. The ProjectDesignReviewPlan object is changed in place before those writes, and
 * DownloadRecords fetches a stored file by its path.
 */
namespace BrideNex.Program.Manager.Client.Pages.PDRP;

using BlazorDownloadFile;
using Zaldetor.CosmosDB.Extensions;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.PDRP.Model;
using BrideNex.Commons.Client.Services;
using BrideNex.Commons.Client.Shared.Misc;
using BrideNex.Shared;
using BrideNex.Shared.Constants;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;

public partial class ProjectManagingDataQualityView
{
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

    private bool isEditable;

    private MudForm formApplicant = new();

    private ProjectManagingDataQualityFormModel.ProjectManagingDataQualityFluentValidator projectManagingDataQualityFluentValidator = new();
    private ProjectManagingDataQualityFormModel projectManagingDataQuality = new();

    protected override async Task OnParametersSetAsync()
    {
        this.projectManagingDataQuality = new ProjectManagingDataQualityFormModel(this.ProjectDesignReviewPlan.ManagingDataQuality);
        var validationResult = await this.projectManagingDataQualityFluentValidator.ValidateAsync(this.projectManagingDataQuality);
        // Only the exact, case-sensitive role string "reviewer" turns editing off; every other
        // value, including an empty one, leaves the form editable.
        this.isEditable = this.PmRole != "reviewer";
    }

    private async Task OnApprove()
    {
        // Collects the blob versions saved in this approval so the catch below can hand them to
        // RestoreSnapshotsRequestCommand; an entry is added only after the save reports success.
        var snapshots = new List<BrideNex.Shared.Model.BlobVersioned>();
        // Approval needs either a freshly picked file or an already stored path; with both null it
        // stops here before any server call.
        if (this.projectManagingDataQuality.RecordsFile == null && this.projectManagingDataQuality.RecordsPath == null)
        {
            this.Toaster.Add("Please, upload Government ID file for selected questions.", Severity.Error);
            return;
        }

        try
        {
            // An upload happens only when a new file with a non-empty name is selected; with just
            // RecordsPath set, the existing path is kept unchanged.
            if (!string.IsNullOrEmpty(this.projectManagingDataQuality?.RecordsFile?.Name))
            {
                var recordsPath = FilePathConstructor.GetPdrpProjectManagingDataQualityPath(
                    this.ProjectDesignReviewPlan.ProjectId,
                    this.ProjectDesignReviewPlan.ProjectPeriodId,
                    this.ProjectDesignReviewPlan.Id,
                    this.projectManagingDataQuality?.RecordsFile?.Name);

                var result = await this.Mediatr.Send(
                    new SaveWithSnapshotRequestCommand { File = projectManagingDataQuality?.RecordsFile, Path = recordsPath });

                // A reported failure is turned into an exception so that it takes the same
                // restore-and-toast path as a thrown error.
                if (!result.Data.IsSuccess)
                {
                    throw new Exception(result.Data.Message);
                }

                snapshots.Add(result.Data.File);
                // The uploaded blob's Uri replaces RecordsPath, so ToDbEntity below stores the new
                // location.
                this.projectManagingDataQuality.RecordsPath = result.Data.File.Uri;
            }
        }
        catch (Exception ex)
        {
            await this.Mediatr.Send(new RestoreSnapshotsRequestCommand { Snapshots = snapshots });
            this.Toaster.Add("The server was unable to process this request. Please, try later.", Severity.Error);
            Console.WriteLine(ex);
            return;
        }

        // Validation runs after the upload, so a file can already be stored when validation fails
        // and nothing else is written.
        await this.formApplicant.Validate();

        if (this.formApplicant.IsValid)
        {
            this.isEditable = false;
            await this.JsRuntime.InvokeVoidAsync("ScrollToTop");
            // The history must compare the edited model with the stored section before the next
            // lines overwrite ManagingDataQuality, or it would compare the model with itself.
            var properties = ProjectManagingDataQualityFormModel.GetChangerHistory("ManagingDataQuality", this.projectManagingDataQuality!, this.ProjectDesignReviewPlan.ManagingDataQuality);
            // The version is bumped locally, for example 3 becomes 4, and this value is sent as
            // its own "minorVersion" edit.
            this.ProjectDesignReviewPlan.MinorVersion += 1;
            this.ProjectDesignReviewPlan.ManagingDataQuality = this.projectManagingDataQuality!.ToDbEntity();
            this.ProjectDesignReviewPlan.ManagingDataQuality.UpdatedAt = DateTime.UtcNow.ToUnixTimestamp();
            this.ProjectDesignReviewPlan.ManagingDataQuality.Status = "approved";

            try
            {
                var tasks = new List<Task<BrideNex.Shared.Responses.Base.DataCommandClientResponse<BrideNex.Shared.Responses.Base.ApiResponseDto>>>();

                // Both edit commands are started before anything is awaited, so the two requests
                // run concurrently and WhenAll waits for both.
                tasks.Add(this.Mediatr.Send(
                    new EditPdrpRequestCommand
                    {
                        Id = this.ProjectDesignReviewPlan.Id,
                        PartitionId = this.ProjectDesignReviewPlan.ProjectPeriodId,
                        Data = new KeyValuePair<string, object>("ProjectManagingDataQuality", this.ProjectDesignReviewPlan.ManagingDataQuality),
                        Section = "managingDataQuality",
                    }));

                tasks.Add(this.Mediatr.Send(
                    new EditPdrpRequestCommand
                    {
                        Id = this.ProjectDesignReviewPlan.Id,
                        PartitionId = this.ProjectDesignReviewPlan.ProjectPeriodId,
                        Data = new KeyValuePair<string, object>("int", this.ProjectDesignReviewPlan.MinorVersion),
                        Section = "minorVersion",
                    }));

                await Task.WhenAll(tasks);

                // After WhenAll every task has finished, so Result returns at once; one failed
                // response is enough to skip the change record and show the error toast.
                if (tasks.Any(x => !x.Result.Data.IsSuccess))
                {
                    throw new Exception("We were unable to process your submission. Please, try later.");
                }

                this.CreatePDRPChangeRecord(properties, "Managing Data Quality", false);

                this.Toaster.Add("The section was approved.", Severity.Success);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                this.Toaster.Add("We were unable to process your submission. Please, try later.", Severity.Error);
            }

            // The refresh is requested whether the edits succeeded or failed, but not when form
            // validation failed.
            this.RefreshPage.CallRequestRefresh();
        }
    }

    private async Task DownloadRecords(string url)
    {
        // The download name is the last '/' segment of the path; for example, "a/b/records.zip"
        // gives "records.zip", which is saved as application/zip under the 100 MB limit constant.
        var title = url.Split("/").LastOrDefault();
        var record = await this.Mediatr.Send(new GetFileContentRequestCommand { Path = url });

        if (record.Data.IsSuccess)
        {
            await this.DownloadFileService.DownloadFile(title, record.Data.Content, FileMaxSizes.MB100, "application/zip", null);
        }
        else
        {
            this.Toaster.Add("Failed to download file. Please, try again later.", Severity.Error);
        }
    }
}
