/*
 * Shows the property owner section of a design review plan, decides whether it can be approved,
 * and lets the user approve it or download the uploaded ID file. Each time parameters are set, the
 * section is rebuilt into a form model and validated. That result, together with the status and
 * role, decides whether approval is allowed. Approving changes the shared plan object and sends an
 * edit command through the mediator. A page refresh is then requested.
 */
using BlazorDownloadFile;

using Zaldetor.CosmosDB.Extensions;
using Zaldetor.Model.Projects;
using Zaldetor.Model.Projects.PDRP;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.PIN.Constants;
using BrideNex.Commons.Client.Forms.Projects.PIN.Model;
using BrideNex.Commons.Client.Services;
using BrideNex.Shared;
using BrideNex.Shared.Responses;

using MediatR;

using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

using MudBlazor;

using System;
using System.Threading.Tasks;

namespace BrideNex.Program.Manager.Client.Pages.PDRP
{
    public partial class PropertyOwnerView : ComponentBase
    {
        #region Parameters
        [Inject] private IBlazorDownloadFileService DownloadFileService { get; set; } = null!;
        [Inject] private IJSRuntime JsRuntime { get; set; } = null!;
        [Inject] private ISnackbar Toaster { get; set; } = null!;
        [Inject] private IRefreshRequestService RefreshPage { get; set; } = null!;
        [Inject] private IMediator Mediatr { get; set; } = null!;

        [Parameter]
        public string PmRole { get; set; } = string.Empty;

        [Parameter]
        public ProjectDesignReviewPlan ProjectDesignReviewPlan { get; set; } = new();

        [Parameter]
        public Project Project { get; set; } = new();

        #endregion

        #region Private properties

        /// <summary>
        /// Validator whose result is one of the three conditions that gate approval.
        /// </summary>
        private PropertyOwnerListFormModel.PropertyOwnerListFluentValidator propertyOwnerValidator = new();
        private PropertyOwnerListFormModel propertyOwner = new();
        private bool canApprove;

        #endregion

        protected override async Task OnParametersSetAsync()
        {
            // The form model is rebuilt on every parameter update so validation always runs
            // against the plan's current property owner data.
            propertyOwner = new PropertyOwnerListFormModel(ProjectDesignReviewPlan.PropertyOwner);
            var validation = await propertyOwnerValidator.ValidateAsync(propertyOwner);
            // All three conditions must hold. For example, a valid section with status "pending"
            // but PmRole "reviewer" gives false, and so does any status other than "pending".
            canApprove = validation.IsValid && ProjectDesignReviewPlan.PropertyOwner.Status == "pending" && PmRole != "reviewer";
        }

        private async Task OnApprove()
        {
            await JsRuntime.InvokeVoidAsync("ScrollToTop");
            // Status and timestamp are written onto the parameter object before sending, so the
            // payload below carries them and the parent sees the change too.
            ProjectDesignReviewPlan.PropertyOwner.Status = "approved";
            ProjectDesignReviewPlan.PropertyOwner.UpdatedAt = DateTime.UtcNow.ToUnixTimestamp();

            try
            {
                // Only the property owner section is sent. The command's Section and Data name
                // tell the server which part of the plan to update.
                var resp = await Mediatr.Send(new EditPdrpRequestCommand
                {
                    Id = ProjectDesignReviewPlan.Id,
                    PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                    Data = new("PropertyOwnerList", ProjectDesignReviewPlan.PropertyOwner),
                    Section = "propertyOwner"
                });

                // An unsuccessful response is thrown into the catch below, so server rejections
                // and transport errors end in the same error toast.
                if (!resp.Data.IsSuccess)
                {
                    throw new Exception("The server was unable to process this request. Please, try later.");
                }

                Toaster.Add($"The section was approved.", Severity.Success);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                Toaster.Add("The server was unable to process this request. Please, try later.", Severity.Error);
            }

            // The refresh is requested after both success and failure.
            RefreshPage.CallRequestRefresh();
        }

        private async Task OnDownloadGovernmentalId(string filePath)
        {
            var resp = await Mediatr.Send(new GetFileContentRequestCommand()
            {
                Path = filePath
            });

            if (resp.Data.IsSuccess)
            {
                // The download name is built from the project's entity title, and the content is
                // passed with the FileMaxSizes.MB40 limit and a PDF content type.
                await DownloadFileService.DownloadFile($"{Project.TitleComponents.Entity} - Property Owner Id.pdf", resp.Data.Content, FileMaxSizes.MB40, "application/pdf");
            }
            else
            {
                Toaster.Add("Failed to download file. Please, try again later.", Severity.Error);
            }
        }
    }
}
