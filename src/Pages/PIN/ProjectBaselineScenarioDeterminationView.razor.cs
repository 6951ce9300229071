/*
 * Shows a project interest note's baseline determination and lets the user approve it. Whenever
 * parameters are set, the component rebuilds a form model from the note's determination and
 * validates it. Approval is enabled only when validation passes, the status is "pending" and the
 * role is not "reviewer". Approving edits the note's determination in place and sends an edit
 * command through the mediator. It then shows a toast for the outcome and asks the page to
 * refresh.
 */
namespace BrideNex.Program.Manager.Client.Pages.PIN
{
	using System;
	using System.Collections.Generic;
	using System.Threading.Tasks;
	using global::Zaldetor.Model.Projects;
	using global::Zaldetor.Model.Projects.PIN;
	using global::BrideNex.Commons.Client.Commands;
	using global::BrideNex.Commons.Client.Forms.Projects.InfoBoxes;
	using global::BrideNex.Commons.Client.Forms.Projects.PIN.Model;
	using global::BrideNex.Commons.Client.Services;
	using global::BrideNex.Shared.Responses.Base;
	using global::FluentValidation;
	using global::FluentValidation.Results;
	using global::MediatR;
	using global::Microsoft.AspNetCore.Components;
	using global::Microsoft.JSInterop;
	using global::MudBlazor;
	using Zaldetor.CosmosDB.Extensions;
	using Severity = global::MudBlazor.Severity;

	public partial class ProjectBaselineScenarioDeterminationView : ComponentBase
	{
		private ProjectBaselineScenarioDeterminationFormModel.ProjectBaselineDeterminationValidator projectBaselineDeterminationValidator = new ();
		private ProjectBaselineScenarioDeterminationFormModel projectBaselineDetermination = new ();
		private bool canApprove = false;

        [Inject]
        private IJSRuntime JsRuntime { get; set; }

        [Inject]
        private ISnackbar Toaster { get; set; }

        [Inject]
        private IRefreshRequestService RefreshPage { get; set; }

        [Inject]
        private IMediator Mediatr { get; set; }

        [Parameter]
        public ProjectInterestNote ProjectInterestNote { get; set; } = new ProjectInterestNote();

        [Parameter]
        public Project Project { get; set; } = new Project();

        [Parameter]
        public string PmRole { get; set; } = string.Empty;

        protected override async Task OnParametersSetAsync()
		{
			this.projectBaselineDetermination = new ProjectBaselineScenarioDeterminationFormModel(ProjectInterestNote.ProjectBaselineDetermination);
			ValidationResult result = await this.projectBaselineDeterminationValidator.ValidateAsync(this.projectBaselineDetermination);
			// Recomputed on every parameter set, so a refreshed note whose status is no longer
			// "pending" clears canApprove again.
			this.canApprove = result.IsValid && ProjectInterestNote.ProjectBaselineDetermination.Status == "pending" && PmRole != "reviewer";
		}

		private async Task OnApprove()
		{
			await this.JsRuntime.InvokeVoidAsync("ScrollToTop");
			// The parameter object is edited directly, and these edited values are what the
			// request below sends.
			ProjectInterestNote.ProjectBaselineDetermination.Status = "approved";
			ProjectInterestNote.ProjectBaselineDetermination.UpdatedAt = DateTime.UtcNow.ToUnixTimestamp();
			try
			{
				// Only the baseline determination section is sent, keyed as
				// "ProjectBaselineDetermination", with the project id as the partition.
				EditPinRequestCommand request = new()
				{
					Id = ProjectInterestNote.Id,
					PartitionId = ProjectInterestNote.ProjectId,
					Data = new KeyValuePair<string, object>("ProjectBaselineDetermination", ProjectInterestNote.ProjectBaselineDetermination),
					Section = "projectBaselineDetermination",
				};
				DataCommandClientResponse<ApiResponseDto> response = await this.Mediatr.Send(request);
				// An unsuccessful response is turned into an exception, so the one catch block
				// reports both API failures and thrown errors with the same error toast.
				if (response.Data.IsSuccess == false)
				{
					throw new Exception("We were unable to process your submission. Please, try later.");
				}
				this.Toaster.Add("Congratulations, this section was approved!", Severity.Success);
			}
			catch (Exception exception)
			{
				Console.WriteLine(exception);
				this.Toaster.Add("We were unable to process your submission. Please, try later.", Severity.Error);
			}

			// Runs after both success and failure, because the catch block absorbs the exception.
			this.RefreshPage.CallRequestRefresh();
		}
	}
}
