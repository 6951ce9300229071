/*
 * Builds a credit claim from a design review plan and submits it, which the success message
 * reports as preapproving the plan. A fresh ID is assigned, a readable ID is taken from a server
 * counter, and the project is fetched by the plan's project and owner IDs. Selected project
 * fields, the plan's location and the plan's owner contact details are copied into the claim. The
 * claim is then sent with the plan and period IDs.
 */
using BlazorDownloadFile;

using Zaldetor.Model.CreditClaims;
using Zaldetor.Model.Projects;
using Zaldetor.Model.Projects.PDRP;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Services;
using BrideNex.Shared;
using BrideNex.Shared.Responses;

using MediatR;

using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

using MudBlazor;

namespace BrideNex.Program.Manager.Client.Pages.PDRP
{
    public partial class ReviewAndPreapprove : ComponentBase
    {
        #region Parameters
        [Inject] private IBlazorDownloadFileService DownloadFileService { get; set; } = null!;
        [Inject] private IJSRuntime JsRuntime { get; set; } = null!;
        [Inject] private ISnackbar Toaster { get; set; } = null!;
        [Inject] private IRefreshRequestService RefreshPage { get; set; } = null!;
        [Inject] private IMediator Mediatr { get; set; } = null!;

        [Parameter]
        public ProjectDesignReviewPlan ProjectDesignReviewPlan { get; set; } = new();

        [Parameter]
        public Project Project { get; set; } = new();

        [Parameter]
        public string PmRole { get; set; } = string.Empty;
        #endregion

        #region Private properties
        /// <summary>
        /// One claim object is kept for the component's lifetime, and each call overwrites its
        /// fields before sending.
        /// </summary>
        private CreditClaim creditClaim = new();
        #endregion

        private async Task OnClaimCredits()
        {
            creditClaim.Id = Guid.NewGuid().ToString();
            
            // Failures at this step and at the project fetch are thrown outside the try block. The
            // exception leaves the method and no toast is shown.
            var counterResp = await Mediatr.Send(new GenerateClaimCounterRequestCommand());
            if (!counterResp.Data.IsSuccess)
            {
                throw new Exception(counterResp.Data.Message);
            }
            creditClaim.ReadableId = counterResp.Data.Content;

            // The project is fetched fresh using IDs from the plan, not taken from the Project
            // parameter.
            var projectResp = await Mediatr.Send(new GetProjectRequestCommand()
            { 
                ProjectId = ProjectDesignReviewPlan.ProjectId, 
                ProjectOwnerId = ProjectDesignReviewPlan.ProjectOwnerId 
            });
            if (!projectResp.Data.IsSuccess)
            {
                throw new Exception(projectResp.Data.Message);
            }

            var project = projectResp.Data.Project;

            creditClaim.Project.Id = project.Id;
            creditClaim.Project.PartitionId = project.PartitionId;
            creditClaim.Project.Title = project.Title;
            creditClaim.Project.Status = project.Status;
            creditClaim.Project.CreatedAt = project.CreatedAt;
            creditClaim.Project.UpdatedAt = project.UpdatedAt;
            creditClaim.Project.IsActive = project.IsActive;
            // Address and owner contact details come from the plan, while the fields above come
            // from the fetched project.
            creditClaim.Project.Address = ProjectDesignReviewPlan.ProjectLocation;
            creditClaim.Project.ProjectOwner.Id = ProjectDesignReviewPlan.ProjectOwnerId;
            creditClaim.Project.ProjectOwner.Name = ProjectDesignReviewPlan.ProjectOwner.Name;
            creditClaim.Project.ProjectOwner.Phone = ProjectDesignReviewPlan.ProjectOwner.Phone;
            creditClaim.Project.ProjectOwner.Email = ProjectDesignReviewPlan.ProjectOwner.Email;

            try
            {
                // The plan and period IDs go with the claim so the server can associate it with
                // this plan.
                var claimResp = await Mediatr.Send(new CreateCreditClaimRequestCommand { CreditClaim = creditClaim, PdrpId = ProjectDesignReviewPlan.Id, ProjectPeriodId = ProjectDesignReviewPlan.ProjectPeriodId });
                // Only creation failures land in the catch and produce the error toast.
                if (!claimResp.Data.IsSuccess)
                {
                    throw new Exception(claimResp.Data.Message);
                }

                Toaster.Add($"The PDRP was preapproved.", Severity.Success);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                Toaster.Add("The server was unable to process this request. Please, try later.", Severity.Error);
            }
        }
    }
}
