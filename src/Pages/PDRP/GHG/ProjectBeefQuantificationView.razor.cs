/*
 * Code-behind for a view that lists and edits a project's beef GHG quantification entries, held in
 * the beef section of the project design review plan. When parameters are set it takes that
 * section, keeps a JSON snapshot of it, works out whether editing is allowed, collects the
 * selected fields and reloads the table list. After the first render, a URI containing "/beef/"
 * opens the drawer on the entry whose id is GhgId, or in add mode when GhgId is empty. Edits and
 * deletes change the shared entry list and then call OnSave, which compares the list with the
 * snapshot, sends the section to the server and records the change history.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Zaldetor.Model.CFT.Misc;
using Zaldetor.Model.Projects.PDRP.GHG;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.ChangeHistory;
using BrideNex.Commons.Client.CFT.GHG.Beef;
using BrideNex.Commons.Client.CFT.GHG;
using System.Linq.Expressions;
using BrideNex.Shared.Responses.Base;
using BrideNex.Commons.Client.Services;
using BrideNex.Commons.Client.Helper;
using BrideNex.Commons.Client.Shared.Projects;
using Newtonsoft.Json;
using Zaldetor.Model.CFT.Beefs;
using Zaldetor.Model.Projects.PDRP;

namespace BrideNex.Program.Manager.Client.Pages.PDRP.GHG
{
    public partial class ProjectBeefQuantificationView : BasePDRPChangeRecord
    {
        [Inject] private ISnackbar? Toaster { get; set; }
        [Inject] private NavigationManager? NavigationManager { get; set; }
        [Inject] private IRefreshRequestService? RefreshPage { get; set; }
        [Parameter] public string PmRole { get; set; } = string.Empty;
        [Parameter] public string? GhgId { get; set; } = string.Empty!;
        ProjectBeefQuantification projectBeefQuantification = new ProjectBeefQuantification();
        BeefGhgDrawer BeefViewEdit = new BeefGhgDrawer();
        List<GhgField> ghgSelectedField = new List<GhgField>();
        bool isEditable = false;
        bool viewBeefEdit = false;
        private string quantification = string.Empty;

        protected override void OnParametersSet()
        {
            projectBeefQuantification = ProjectDesignReviewPlan.ProjectGhgQuantification.Beef;
            // The snapshot is the "before" state that OnSave compares against. The field above
            // refers to the plan's own object, so later edits change that object directly and
            // leave no older copy.
            quantification = JsonConvert.SerializeObject(projectBeefQuantification);
            // Editing is blocked when the plan status is exactly "approved" or the role is exactly
            // "reviewer"; both are case-sensitive string comparisons.
            isEditable = ProjectDesignReviewPlan.Status != "approved" && PmRole != "reviewer";
            GetSelectedGHGField();
            isBeefGhgDataInitialized = false;
            InitializeOrUpdateBeefGhgData();
        }
        private bool isBeefGhgDataInitialized = false;
        private void InitializeOrUpdateBeefGhgData()
        {
            // The table list is taken from the plan when the flag is cleared: on each parameter
            // set and when the drawer closes.
            if (!isBeefGhgDataInitialized)
            {
                // This assigns the same list, not a copy, so replacements and removals in
                // projectBeefQuantification.Ghg show up in the table.
                beefGhgData = projectBeefQuantification.Ghg;
                isBeefGhgDataInitialized = true;
            }
        }
        private void OnDrawerClose()
        {
            isBeefGhgDataInitialized = false;
            InitializeOrUpdateBeefGhgData();
        }

        List<BeefGhg> beefGhgData = new List<BeefGhg>();
        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                NavigateToFormAction();
            }
        }

        private void GetSelectedGHGField()
        {
            ghgSelectedField = new List<GhgField>();
            // The loop flattens every entry's Fields and keeps the first occurrence of each, in
            // order, using GhgField's equality. For example, entries with fields [A, B] and [B, C]
            // give [A, B, C].
            foreach (var item in projectBeefQuantification.Ghg.Select(c => c.Fields).ToList().SelectMany(d => d).ToList())
            {
                if (!ghgSelectedField.Contains(item))
                    ghgSelectedField.Add(item);
            }
        }

        private void NavigateToFormAction()
        {
            if (NavigationManager.Uri.Contains("/beef/"))
            {
                viewBeefEdit = true;
                // The flag changes after rendering has already happened, so a re-render has to be
                // requested for the drawer to appear.
                StateHasChanged();

                if (!string.IsNullOrEmpty(GhgId))
                {
                    var data = projectBeefQuantification.Ghg.Where(c => c.Id == GhgId).FirstOrDefault();
                    // The index is shown 1-based in the title. An id that matches no entry gives a
                    // null entry and index -1, which produces the title "Beef Quantification 0".
                    var index = projectBeefQuantification.Ghg.FindIndex(c => c.Id == GhgId);
                    BeefViewEdit.Prepare(data, $"{Project.TitleComponents.Entity} V{ProjectDesignReviewPlan.MajorVersion}.{ProjectDesignReviewPlan.MinorVersion} / GHG / Project / Beef / Beef Quantification {index + 1}", "projectBeefQuantification", GhgId, false);
                }
                else
                {
                    BeefViewEdit.Prepare(null, $"{Project.TitleComponents.Entity} V{ProjectDesignReviewPlan.MajorVersion}.{ProjectDesignReviewPlan.MinorVersion} / GHG / Project / Beef / Add New Beef Quantification", "projectBeefQuantification", null, false);
                }
            }
        }

        async Task OnActiveBeefGhgChange(BeefGhg beefghg, bool isValidated)
        {
            if (isValidated)
            {
                // A validated entry goes back to "pending" before it is stored.
                beefghg.Status= "pending";
            }
            var index = projectBeefQuantification.Ghg.FindIndex(d => d.Id == beefghg.Id);

            // An entry whose id is not in the list is dropped without any save.
            if (index != -1)
            {
                projectBeefQuantification.Ghg[index] = beefghg;
                await OnSave();
            }
        }

        private async Task OnDeleteBeef(BeefGhg ghg)
        {
            // First throws if no entry has this id; that exception is not caught by the save
            // handling but reaches the caller through the returned task.
            projectBeefQuantification.Ghg.Remove(projectBeefQuantification.Ghg.First(x => x.Id == ghg.Id));
            await OnSave();
            // The selected fields are rebuilt even when the save failed, because OnSave handles
            // its own errors and does not throw.
            GetSelectedGHGField();
        }

        private async Task OnSave()
        {

            try
            {
                ProjectBeefQuantification oldData = JsonConvert.DeserializeObject<ProjectBeefQuantification>(quantification);
                // The change list is built before the plan section is reassigned, from the current
                // entries compared with the snapshot's entries.
                List<PDRPChangedProperty> properties = BeefGHGChangeHistory.GetChangedPropertyBeefGhg("projectBeefQuantification", projectBeefQuantification.Ghg, oldData.Ghg);
                ProjectDesignReviewPlan.ProjectGhgQuantification.Beef = projectBeefQuantification;

                var response = await Mediatr.Send(new EditPdrpRequestCommand
                {
                    Id = ProjectDesignReviewPlan.Id,
                    PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                    Data = new KeyValuePair<string, object>("ProjectBeefQuantification", ProjectDesignReviewPlan.ProjectGhgQuantification.Beef),
                    Section = "projectGhgQuantification/beef"
                });

                // Throwing here sends a rejected response to the same error toast as a transport
                // failure, and it skips the change-history record.
                if (!response.Data.IsSuccess)
                    throw new Exception("The server was unable to process this request. Please, try later.");

                CreatePDRPChangeRecord(properties, "GHG", true);
                Toaster.Add("Your changes were submitted.", Severity.Success);

            }
            catch (Exception err)
            {
                Console.WriteLine(err);
                Toaster.Add("We were unable to process your submission. Please, try later.", Severity.Error);
            }

            // This runs after every save attempt, whether it succeeded or not. It checks the plan
            // status only and then asks the page to refresh.
            isEditable = ProjectDesignReviewPlan.Status != "approved";
            RefreshPage.CallRequestRefresh();
        }

        public async void ProjectYearChange(int year)
        {
            // The base class handles the year change first; the refresh request follows once that
            // completes.
            await base.OnProjectYearsChange(year);
            RefreshPage.CallRequestRefresh();
        }
    }
}
