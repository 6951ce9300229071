/*
 * Shows one project in a drawer, with its interest note, current design review plan and rejected
 * plans, and offers links to them and a report download. PrepareAsync resets every field, then
 * sends three Mediator requests at the same time, for the project, its interest note and its
 * period. The project and the note must both succeed before the period is used. If the period has
 * an id, the current plan is fetched, then each plan the period lists as rejected is fetched one
 * at a time. The view and download handlers read the fields PrepareAsync set, so they depend on it
 * having run.
 */
using BlazorDownloadFile;
using Zaldetor.CosmosDB.Extensions;
using Zaldetor.Model.Projects;
using Zaldetor.Model.Projects.PDRP;
using Zaldetor.Model.Projects.PIN;
using Zaldetor.Model.ProjectPeriods;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Helper;
using BrideNex.Commons.Client.Shared.Misc;
using BrideNex.Commons.Client.Shared.Misc.BackDrawer;
using BrideNex.Shared;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;

namespace BrideNex.Program.Manager.Client.Pages.Projects;

public partial class ProjectViewDrawer : BaseDrawerComponent
{

    [Parameter] public bool Open { get; set; }
    [Parameter] public EventCallback<bool> OpenChanged { get; set; }
    [Inject] private IBlazorDownloadFileService DownloadFileService { get; set; }

    [Inject]
    private NavigationManager NavigationManager { get; set; }

    [Inject]
    private ISnackbar Toaster { get; set; }

    [Inject]
    private IJSRuntime JSRuntime { get; set; }

    [Inject]
    private IMediator Mediatr { get; set; }

    private Project project = new();
    private ProjectInterestNote projectInterestNote = new();
    private ProjectDesignReviewPlan? projectDesignReviewPlan = new();
    private List<ProjectDesignReviewPlan> rejectedProjectDesignReviewPlans = new();
    private ProjectPeriod projectPeriod = new();

    bool isLoading = false;

    private async Task OnCloseDrawer(bool open)
    {
        Open = open;
        await OpenChanged.InvokeAsync(Open);
    }

    public async Task PrepareAsync(string projectId, string partitionId)
    {
        // Resetting first means an early return never leaves the previous project's data on
        // screen.
        project = new Project();
        projectInterestNote = new ProjectInterestNote();
        projectDesignReviewPlan = new ProjectDesignReviewPlan();
        rejectedProjectDesignReviewPlans = new List<ProjectDesignReviewPlan>();
        projectPeriod = new ProjectPeriod();

        // The double negation returns when projectId is null or empty, so the drawer keeps the
        // blank objects set above.
        if (!string.IsNullOrEmpty(projectId) == false)
        {
            return;
        }

        var projectCommand = new GetProjectRequestCommand
        {
            ProjectId = projectId,
            ProjectOwnerId = partitionId
        };

        var projectResp = Mediatr.Send(projectCommand);

        var pinCommand = new GetPINForProjectRequestCommand
        {
            ProjectId = projectId,
            PartitionId = partitionId
        };

        var pinResp = Mediatr.Send(pinCommand);

        var projectPeriodCommand = new GetProjectPeriodRequestCommand
        {
            ProjectId = projectId
        };

        var periodResp = Mediatr.Send(projectPeriodCommand);

        // All three requests run together, and Result is read only after WhenAll, so reading it
        // does not block.
        await Task.WhenAll(projectResp, pinResp, periodResp);

        // A failed project request returns before the note and period are assigned. A failed note
        // request keeps the project but leaves the period blank.
        if (!projectResp.Result.Data.IsSuccess)
        {
            isLoading = false;
            return;
        }

        project = projectResp.Result.Data.Project;

        if (!pinResp.Result.Data.IsSuccess)
        {
            isLoading = false;
            return;
        }

        projectInterestNote = pinResp.Result.Data.ProjectInterestNote;

        // A missing period becomes an empty one, whose empty Id takes the else branch below and
        // sets the plan to null.
        projectPeriod = periodResp.Result.Data.ProjectPeriod ?? new ProjectPeriod();

        BackTitle = $"Projects / {project.TitleComponents.Entity}";

        // Get PDRP Data
        if (projectPeriod != null && !string.IsNullOrEmpty(projectPeriod.Id))
        {
            var pdrpCommand = new GetPdrpForProjectRequestCommand
            {
                ProjectId = projectId,
                ProjectPeriodId = projectPeriod.Id
            };

            var pdrpResp = await Mediatr.Send(pdrpCommand);

            if (!pdrpResp.Data.IsSuccess)
            {
                // Null means there is no current plan, and the rejected list stays empty.
                projectDesignReviewPlan = null;
            }
            else
            {
                projectDesignReviewPlan = pdrpResp.Data.Pdrp;

                // Only statuses exactly equal to "rejected" match. Each lookup is awaited in turn,
                // and a failed one is skipped without notice.
                foreach (var pdrp in projectPeriod.Pdrps)
                {
                    if (pdrp.Status == "rejected")
                    {
                        var rejectedPDRPCommand = new GetPdrpByIdRequestCommand
                        {
                            PdrpId = pdrp.PdrpId
                        };

                        var resp = await Mediatr.Send(rejectedPDRPCommand);

                        if (resp.Data.IsSuccess)
                        {
                            rejectedProjectDesignReviewPlans.Add(resp.Data.Pdrp);
                        }

                    }
                }
            }

        }
        else
        {
            projectDesignReviewPlan = null;
        }

        isLoading = false;
    }

    private async void ViewPin(string projectId)
    {
        // Calls the browser's window.open with "_blank", so the note opens in a new tab.
        await JSRuntime.InvokeVoidAsync("open", $"/pin/{projectId}/{projectInterestNote.Id}", "_blank");
    }

    private async void ViewPDRP()
    {
        // If there is no plan, the null-conditional leaves the last URL segment empty.
        await JSRuntime.InvokeVoidAsync("open", $"/pdrp/{projectPeriod.Id}/{projectDesignReviewPlan?.Id}", "_blank");
    }

    private void ViewRejectedPDRP(string partitionId, string pdrpId)
    {
        // Navigates in the same tab; false, false means no forced page reload and no replacing of
        // the history entry.
        NavigationManager.NavigateTo($"/pdrp/{partitionId}/{pdrpId}", false, false);
    }

    private async Task DownloadRejectedPDRP(string projectPeriodId)
    {
        // The file comes from the credit claim of the given period, not from a plan record.
        var creditClaimCommand = new GetCreditClaimByProjectPeriodRequstCommand
        {
            ProjectPeriodId = projectPeriodId
        };

        var creditClaimResp = await Mediatr.Send(creditClaimCommand);

        if (!creditClaimResp.Data.IsSuccess)
        {
            Toaster.Add($"Failed to get Rejected PDPR. Please, try again later.", Severity.Error);
            return;
        }

        var creditClaim = creditClaimResp.Data.CreditClaim;

        // The claim's report path is read without a null check on FcruClaim.
        var command = new GetFileContentRequestCommand
        {
            Path = creditClaim.FcruClaim.Report
        };

        var resp = await Mediatr.Send(command);

        if (resp.Data.IsSuccess)
        {
            // The content is saved as report.pdf with a 40 MB size limit.
            await DownloadFileService.DownloadFile("report.pdf", resp.Data.Content, FileMaxSizes.MB40, "application/pdf");
        }
        else
        {
            Toaster.Add($"Failed to download file. Please, try again later.", Severity.Error);
        }
    }
}
