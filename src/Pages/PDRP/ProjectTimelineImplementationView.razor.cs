/*
 * Code-behind for a Blazor component that shows the project timeline of a design review plan and
 * lets the user approve its implementation. Each time parameters are set, it rebuilds a form model
 * from the timeline and validates it to decide whether approval is allowed. Approving sets the
 * status and timestamp on the bound plan, sends two edit commands through the mediator at once,
 * shows a toast, then requests a page refresh.
 */
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.PIN.Model;
using BrideNex.Commons.Client.Services;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using Zaldetor.Model.Projects;
using Zaldetor.Model.Projects.PDRP;
using Zaldetor.Model.Projects.PIN;
using BrideNex.Shared.Responses.Base;
using Zaldetor.CosmosDB.Extensions;

namespace BrideNex.Program.Manager.Client.Pages.PDRP
{
	public partial class ProjectTimelineImplementationView
	{
		[Parameter]
		public ProjectDesignReviewPlan ProjectDesignReviewPlan { get; set; } = new ProjectDesignReviewPlan();
		[Parameter]
		public Project Project { get; set; } = new Project();
		[Parameter]
		public string PmRole { get; set; } = string.Empty;
        [Inject] private IJSRuntime JsRuntime { get; set; }
		private ProjectTimelineFormModel.ProjectTimelineImplementationValidator projectTimelineValidator = new ();
		private ProjectTimelineFormModel projectTimeline = new ();
        [Inject]
        private ISnackbar Toaster { get; set; }
        [Inject]
        private IMediator Mediatr { get; set; }
		[Inject]
        private IRefreshRequestService RefreshPage { get; set; }
		private bool canApprove = false;
		
		protected override async Task OnParametersSetAsync()
		{
			projectTimeline = new ProjectTimelineFormModel(ProjectDesignReviewPlan.ProjectTimeline);

            var validationResult = await projectTimelineValidator.ValidateAsync(projectTimeline);

            // All three conditions must hold, so a valid timeline whose status is already
            // "approved", or any user with the "reviewer" role, cannot approve.
            canApprove = validationResult.IsValid && ProjectDesignReviewPlan.ProjectTimeline.ImplementationStatus == "pending" && PmRole != "reviewer";
        }

		private async Task OnApprove()
		{
			await JsRuntime.InvokeVoidAsync("ScrollToTop");
			
			ProjectDesignReviewPlan.ProjectTimeline.ImplementationStatus = "approved";
			// Stored as a Unix timestamp, which is why the second command tags its value as
			// "long".
			ProjectDesignReviewPlan.ProjectTimeline.UpdatedAt = DateTime.UtcNow.ToUnixTimestamp();
			try
			{
				// Each command updates one field of the plan, addressed by the path in Section,
				// with the Data key naming the value's type.
				var tasks = new List<Task<DataCommandClientResponse<ApiResponseDto>>>
				{
					Mediatr.Send(new EditPdrpRequestCommand()
					{
						Id = ProjectDesignReviewPlan.Id,
						PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
						Data = new KeyValuePair<string, object>("string", ProjectDesignReviewPlan.ProjectTimeline.ImplementationStatus),
						Section = "projectTimeline/implementationStatus",
					}),
					Mediatr.Send(new EditPdrpRequestCommand()
					{
						Id = ProjectDesignReviewPlan.Id,
						PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
						Data = new KeyValuePair<string, object>("long", ProjectDesignReviewPlan.ProjectTimeline.UpdatedAt),
						Section = "projectTimeline/updatedAt",
					}),
				};
				await Task.WhenAll(tasks);

				// Reading Result is safe here because WhenAll has finished; a rejected response is
				// turned into an exception so both failure kinds share the catch.
				if (tasks.Any(x => !x.Result.Data.IsSuccess))
				{
					throw new Exception("We were unable to process your submission. Please, try later.");
				}

				Toaster.Add("The section was approved.", Severity.Success);
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
				Toaster.Add("The server was unable to process this request. Please, try later.", Severity.Error);
			}


			// Runs after success and failure alike.
			RefreshPage.CallRequestRefresh();
		}
    }
}
