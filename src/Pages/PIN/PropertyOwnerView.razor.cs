/*
 * Shows the property owner section of a project interest note and lets the user approve it or
 * download the owner's government ID. Whenever parameters are set, the owner data is copied into a
 * form model and validated, and that result decides whether approval is offered. Approving saves
 * the section through a mediator command, then asks the page to refresh.
 */
using System;
using System.Collections.Generic;
using static System.Console;
using System.Threading.Tasks;
using BlazorDownloadFile;
using Zaldetor.CosmosDB.Extensions;
using Zaldetor.Model.Projects;
using Zaldetor.Model.Projects.PIN;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.InfoBoxes;
using BrideNex.Commons.Client.Forms.Projects.PIN;
using BrideNex.Commons.Client.Forms.Projects.PIN.Constants;
using BrideNex.Commons.Client.Forms.Projects.PIN.Model;
using BrideNex.Commons.Client.Services;
using BrideNex.Commons.Client.Shared.Misc;
using BrideNex.Shared;
using BrideNex.Shared.Responses;
using BrideNex.Shared.Responses.Base;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;

namespace BrideNex.Program.Manager.Client.Pages.PIN
{
    public partial class PropertyOwnerView
    {
        [Inject]
        IBlazorDownloadFileService? DownloadFileService { get; set; }
        [Inject]
        IJSRuntime JsRuntime { get; set; }
        [Inject]
        ISnackbar Toaster { get; set; }
        [Inject]
        IMediator Mediatr { get; set; }
        [Inject]
        private IRefreshRequestService RefreshPage { get; set; }

        [Parameter]
        public ProjectInterestNote ProjectInterestNote { get; set; } = new ProjectInterestNote();
        [Parameter]
        public Project Project { get; set; } = new Project();
        [Parameter]
        public string PmRole { get; set; } = string.Empty;

        PropertyOwnerListFormModel.PropertyOwnerListFluentValidator propertyOwnerValidator = new PropertyOwnerListFormModel.PropertyOwnerListFluentValidator();
        PropertyOwnerListFormModel propertyOwner = new PropertyOwnerListFormModel();
        /// <summary>
        /// True only when the copied model passes validation, the stored status is exactly
        /// "pending" and the role is not "reviewer"; it is recomputed on every parameter set.
        /// </summary>
        bool canApprove;
        
        protected override async Task OnParametersSetAsync()
        {
            // The model is rebuilt from the parameter each time, so validation reflects the data
            // just passed in rather than an earlier copy.
            this.propertyOwner = new PropertyOwnerListFormModel(this.ProjectInterestNote.PropertyOwner);
            FluentValidation.Results.ValidationResult result =
                await this.propertyOwnerValidator.ValidateAsync(this.propertyOwner);
            this.canApprove = result.IsValid &&
                              this.ProjectInterestNote.PropertyOwner.Status == "pending" && this.PmRole != "reviewer";
        }

        async Task OnApprove()
        {
            await JsRuntime.InvokeVoidAsync("ScrollToTop");
            this.ProjectInterestNote.PropertyOwner.Status = "approved";
            // The time is taken in UTC and stored as a Unix timestamp.
            this.ProjectInterestNote.PropertyOwner.UpdatedAt = DateTime.UtcNow.ToUnixTimestamp();
            try {

                DataCommandClientResponse<ApiResponseDto> response =
                    await this.Mediatr.Send(new EditPinRequestCommand {
                        Id = ProjectInterestNote.Id,
                        PartitionId = ProjectInterestNote.ProjectId,
                        Data = new KeyValuePair<string, object>("PropertyOwnerList", this.ProjectInterestNote.PropertyOwner),
                        Section = "propertyOwner"
                    });
                // Turning an unsuccessful response into an exception sends server refusals and
                // transport errors to the same catch, so both show the same error toast.
                if (!response.Data.IsSuccess) throw new Exception("We were unable to process your submission. Please, try later.");
                Toaster.Add("The section was approved.", Severity.Success);
            } catch(Exception e) {
                WriteLine(e);
                Toaster.Add("The server was unable to process this request. Please, try later.", Severity.Error);
            }
            // The refresh request runs whether the save succeeded or failed.
            RefreshPage.CallRequestRefresh();
        }

        async Task OnDownloadGovernmentalId(string filePath)
        {
            // GetFileContentRequestCommand
            DataCommandClientResponse<FileApiResponseDto> response = await this.Mediatr.Send(new GetFileContentRequestCommand {
                Path = filePath,
            });
            if (response.Data.IsSuccess)
            {
                // The file name comes from the project's title entity, so an entity "North Lot"
                // gives "North Lot - Property Owner Government Id.pdf"; the content is always
                // saved as a PDF, with the 40 MB size constant.
                await this.DownloadFileService.DownloadFile(this.Project.TitleComponents.Entity + " - Property Owner Government Id.pdf",
                    response.Data.Content, FileMaxSizes.MB40, "application/pdf");
            }
            else
            {
                // Failure is detected only from the response flag.
                this.Toaster.Add("Failed to download file. Please, try again later.", Severity.Error);
            }
            
        }
    }
}
