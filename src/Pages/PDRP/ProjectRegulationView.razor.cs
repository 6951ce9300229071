/*
 * Shows a plan's project regulation section, lets a non-reviewer approve it and lets the user
 * download its summary PDF. OnParametersSetAsync rebuilds the form model from the plan and
 * validates it to decide whether approval is offered. OnApprove marks the section approved on the
 * shared plan object and sends that section to the server in one edit command, reporting the
 * outcome in a toast. OnDownloadRegulationSummary fetches the stored summary file by path and
 * hands its content to the download service.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Zaldetor.CosmosDB.Extensions;
using Zaldetor.Model.Projects;
using Zaldetor.Model.Projects.PDRP;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.PIN.Model;
using BrideNex.Commons.Client.Services;
using Microsoft.AspNetCore.Components;
using BrideNex.Shared.Responses;
using BrideNex.Shared.Responses.Base;
using MediatR;
using MudBlazor;
using BlazorDownloadFile;
using BrideNex.Shared;
using System;
using Microsoft.JSInterop;

namespace BrideNex.Program.Manager.Client.Pages.PDRP
{
    public partial class ProjectRegulationView
    {
        [Parameter]
        public ProjectDesignReviewPlan ProjectDesignReviewPlan { get; set; } = new ProjectDesignReviewPlan();

        [Parameter]
        public Project Project { get; set; } = new Project();

        [Parameter] public string PmRole { get; set; } = string.Empty;

        [Inject] private IBlazorDownloadFileService DownloadFileService { get; set; } = default!;
        [Inject] private IJSRuntime JsRuntime { get; set; } = default!;
        [Inject] private ISnackbar Toaster { get; set; } = default!;
        [Inject] private IMediator Mediatr { get; set; } = default!;
        [Inject] private IRefreshRequestService RefreshPage { get; set; } = default!;

        private ProjectRegulationFormModel.ProjectRegulationValidator projectRegulationValidator = new ProjectRegulationFormModel.ProjectRegulationValidator();
        private ProjectRegulationFormModel projectRegulation = new ProjectRegulationFormModel();

        private bool canApprove;

        protected override async Task OnParametersSetAsync()
        {
            // Rebuilt on every parameter change so that validation and the approval check reflect
            // the plan as currently passed in.
            projectRegulation = new ProjectRegulationFormModel(ProjectDesignReviewPlan.ProjectRegulation);

            var validationResults = await projectRegulationValidator.ValidateAsync(projectRegulation);
            // Approval is offered only when validation passes, the section status is exactly
            // "pending" and the role is not reviewer; a valid section already marked "approved"
            // gives false.
            canApprove = validationResults.IsValid && ProjectDesignReviewPlan.ProjectRegulation.Status == "pending" && PmRole != "reviewer";
        }

        private async Task OnApprove()
        {
            // Scroll to top of the page.
            await JsRuntime.InvokeVoidAsync("ScrollToTop");

            // Status and timestamp are set on the plan object before the call, so the entity sent
            // to the server already carries them.
            ProjectDesignReviewPlan.ProjectRegulation.Status = "approved";
            ProjectDesignReviewPlan.ProjectRegulation.UpdatedAt = DateTime.UtcNow.ToUnixTimestamp();
            try
            {
                var serverResult = await Mediatr.Send(new EditPdrpRequestCommand
                {
                    Id = ProjectDesignReviewPlan.Id,
                    PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                    Data = new KeyValuePair<string, object>("ProjectRegulation", ProjectDesignReviewPlan.ProjectRegulation),
                    Section = "projectRegulation",
                });

                // A response that reports failure is turned into an exception so that it ends up
                // in the same catch and error toast as a thrown error.
                if (!serverResult.Data.IsSuccess)
                    throw new Exception("The server was unable to process this request. Please, try later.");

                Toaster.Add("The section was approved.", Severity.Success);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                Toaster.Add("The server was unable to process this request. Please, try later.", Severity.Error);
            }

            // A refresh is requested after both success and failure.
            RefreshPage.CallRequestRefresh();
        }

        private async Task OnDownloadRegulationSummary()
        {
            // The path comes from the form model built in OnParametersSetAsync.
            var response = await Mediatr.Send(new GetFileContentRequestCommand { Path = projectRegulation.SummaryFilePath });

            if (response.Data.IsSuccess)
            {
                // The file name is built from the project's entity title; for example, an entity
                // of "North Farm" gives "North Farm - Regulations Document.pdf".
                await DownloadFileService.DownloadFile(Project.TitleComponents.Entity + " - Regulations Document.pdf", response.Data.Content, FileMaxSizes.MB40,
                "application/pdf");
            }
            else
            {
                // A failed fetch shows this toast, and no download is started.
                Toaster.Add("Failed to download file. Please, try again later.", Severity.Error);
            }
        }
    }
}
