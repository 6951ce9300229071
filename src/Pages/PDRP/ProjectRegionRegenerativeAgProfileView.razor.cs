/*
 * Renders an editable form for a plan's regional regenerative agriculture profile and saves it
 * back to the plan. OnParametersSet rebuilds the form model from the stored profile and decides
 * whether editing is allowed from the plan status and the caller's role. OnSave validates the
 * form, computes a change history against the stored profile, replaces the profile, bumps the
 * plan's minor version and sends both updates to the server in parallel. A change record is
 * created only when both server calls report success, and a page refresh is requested once the
 * save attempt ends.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zaldetor.CosmosDB.Extensions;
using Zaldetor.Model.Projects.PDRP;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.PDRP.Model;
using BrideNex.Commons.Client.Shared.Projects;
using BrideNex.Commons.Client.Services;
using Microsoft.AspNetCore.Components;
using BrideNex.Shared.Responses.Base;
using MudBlazor;
using System;
using Microsoft.JSInterop;

namespace BrideNex.Program.Manager.Client.Pages.PDRP
{
    public partial class ProjectRegionRegenerativeAgProfileView : BasePDRPChangeRecord
    {
        [Inject] private IJSRuntime JsRuntime { get; set; } = default!;
        [Inject] private ISnackbar Toaster { get; set; } = default!;
        [Inject] private IRefreshRequestService RefreshPage { get; set; } = default!;

        [Parameter] public string PmRole { get; set; } = string.Empty;

        /// <summary>
        /// Validated in OnSave, and nothing is written unless it reports the form valid.
        /// </summary>
        private MudForm formApplicant = new MudForm();
        private ProjectRegionRegenerativeAgProfileFormModel.ProjectRegionRegenerativeAgProfileFluentValidator projectRegionRegenerativeAgProfileFluentValidator = new ProjectRegionRegenerativeAgProfileFormModel.ProjectRegionRegenerativeAgProfileFluentValidator();
        private ProjectRegionRegenerativeAgProfileFormModel projectRegionRegenerativeAgProfile = new ProjectRegionRegenerativeAgProfileFormModel();

        private bool isEditable;
        private bool canSave;

        protected override void OnParametersSet()
        {
            // A fresh form model is built from the stored profile every time parameters are set,
            // so whatever the form held before is replaced by the plan's current data.
            projectRegionRegenerativeAgProfile = new ProjectRegionRegenerativeAgProfileFormModel(ProjectDesignReviewPlan.RegionRegenerativeAgProfile);

            // Editing is blocked when the plan is approved or the role is reviewer; for example,
            // status "pending" with role "manager" allows editing, while role "reviewer" blocks it
            // for any status.
            isEditable = ProjectDesignReviewPlan.Status != "approved" && PmRole != "reviewer";
            canSave = isEditable;
        }

        async Task OnSave()
        {
            await formApplicant.Validate();
            if (formApplicant.IsValid)
            {
                // Editing is switched off while the submission is in flight.
                isEditable = false;

                // Scroll to top of the page.
                await JsRuntime.InvokeVoidAsync("ScrollToTop");

                var properties = ProjectRegionRegenerativeAgProfileFormModel.GetChangerHistory(
                    "RegionRegenerativeAgProfile",
                    projectRegionRegenerativeAgProfile,
                    ProjectDesignReviewPlan.RegionRegenerativeAgProfile
                );
                // The version is raised locally and then sent as its own update, so a version of 3
                // is written as 4.
                ProjectDesignReviewPlan.MinorVersion += 1;

                ProjectDesignReviewPlan.RegionRegenerativeAgProfile = projectRegionRegenerativeAgProfile.ToDbEntity();
                ProjectDesignReviewPlan.RegionRegenerativeAgProfile.Status = "approved";
                ProjectDesignReviewPlan.RegionRegenerativeAgProfile.UpdatedAt = DateTime.UtcNow.ToUnixTimestamp();

                try
                {
                    // Both updates start at once, one for the profile section and one for the
                    // minor version, and they are awaited together below.
                    var tasks = new List<Task<DataCommandClientResponse<ApiResponseDto>>>
                    {
                        Mediatr.Send(new EditPdrpRequestCommand
                        {
                            Id = ProjectDesignReviewPlan.Id,
                            PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                            Data = new KeyValuePair<string, object>("ProjectRegionRegenerativeAgProfile", ProjectDesignReviewPlan.RegionRegenerativeAgProfile!),
                            Section = "regionRegenerativeAgProfile"
                        }),
                        Mediatr.Send(new EditPdrpRequestCommand
                        {
                            Id = ProjectDesignReviewPlan.Id,
                            PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                            Data = new KeyValuePair<string, object>("int", ProjectDesignReviewPlan.MinorVersion),
                            Section = "minorVersion"
                        })
                    };
                    await Task.WhenAll(tasks);

                    // Each result is checked after all tasks finish; a single failed update
                    // throws, which the catch below turns into the error toast and skips the
                    // change record.
                    if (tasks.Any(x => !x.Result.Data.IsSuccess))
                        throw new Exception("We were unable to process your submission. Please, try later.");

                    CreatePDRPChangeRecord(properties, "Regulation", true);
                    Toaster.Add("Your changes were submitted.", Severity.Success);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    Toaster.Add("We were unable to process your submission. Please, try later.", Severity.Error);
                }

                // After the attempt, editability depends only on the plan status, not on the role.
                isEditable = ProjectDesignReviewPlan.Status != "approved";

                // A refresh is requested whether the submission succeeded or failed.
                RefreshPage.CallRequestRefresh();
            }
        }
    }
}
