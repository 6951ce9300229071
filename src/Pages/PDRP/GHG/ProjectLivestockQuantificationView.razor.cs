/*
 * Shows and edits the other-livestock GHG quantification of a project design review plan. Each
 * parameter set copies the plan's quantification, keeps a JSON snapshot of it for later change
 * comparison, works out editability and gathers the distinct GHG fields. After the first render, a
 * URL containing "/livestock/" opens the edit drawer for the entry named by GhgId, or for a new
 * entry. Edits and deletions change the in-memory list, then OnSave diffs it against the snapshot,
 * sends an edit command and records the change.
 */
using Zaldetor.Model.CFT.Misc;
using Zaldetor.Model.CFT.OtherLivestock;
using Zaldetor.Model.Projects.PDRP;
using Zaldetor.Model.Projects.PDRP.GHG;
using BrideNex.Commons.Client.CFT.GHG.Livestock;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.ChangeHistory;
using BrideNex.Commons.Client.Helper;
using BrideNex.Commons.Client.Services;
using BrideNex.Shared.Responses.Base;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Newtonsoft.Json;

namespace BrideNex.Program.Manager.Client.Pages.PDRP.GHG;

public partial class ProjectLivestockQuantificationView
{
    [Inject] private ISnackbar Toaster { get; set; }
    [Inject] private NavigationManager NavigationManager { get; set; }
    [Inject] private IRefreshRequestService RefreshPage { get; set; }
    [Parameter] public string PmRole { get; set; } = string.Empty;
    [Parameter] public string GhgId { get; set; } = string.Empty;
    private ProjectOtherLivestockQuantification projectOtherLivestockQuantification = new();
    private LivestockGhgDrawer LivestockViewEdit = new();
    private List<GhgField> ghgSelectedField = new();
    string quantification = string.Empty;
    bool isEditable;
    private bool viewOtherLivestockEdit;
    private List<OtherLivestockGhg> livestockGhgData = new();
    private bool isLivestockGhgDataInitialized = false;
    protected override void OnParametersSet()
    {
        projectOtherLivestockQuantification = ProjectDesignReviewPlan.ProjectGhgQuantification.OtherLivestock;
        // This snapshot is only taken here, so OnSave diffs against the state as of the last
        // parameter set, not the last save.
        quantification = JsonConvert.SerializeObject(projectOtherLivestockQuantification);
        // Editable unless the status is "approved" or the role is "reviewer"; status "draft" with
        // role "manager" gives true.
        isEditable = ProjectDesignReviewPlan.Status != "approved" && PmRole != "reviewer";
        GetSelectedGHGField();
        isLivestockGhgDataInitialized = false;
        InitializeOrUpdateLivestockGhgData();
    }

    private void InitializeOrUpdateLivestockGhgData()
    {
        if (!isLivestockGhgDataInitialized)
        {
            // Assigns the same list object, so additions and removals on the quantification's Ghg
            // list show up here too.
            livestockGhgData = projectOtherLivestockQuantification.Ghg;
            isLivestockGhgDataInitialized = true;
        }
    }

    private void OnDrawerClose()
    {
        // Clearing the flag first makes the call below re-point the list to the current Ghg list.
        isLivestockGhgDataInitialized = false;
        InitializeOrUpdateLivestockGhgData();
    }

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
        // Flattens the Fields of every GHG entry into one list; entries with fields [A, B] and [B,
        // C] yield [A, B, C], with duplicates judged by GhgField equality.
        foreach (var ghgField in projectOtherLivestockQuantification.Ghg.Select(c => c.Fields).ToList().ToList().SelectMany(d => d).ToList())
        {
            if (!ghgSelectedField.Contains(ghgField))
            {
                ghgSelectedField.Add(ghgField);
            }
        }
    }

    private void NavigateToFormAction()
    {
        if (NavigationManager.Uri.Contains("/livestock/"))
        {
            viewOtherLivestockEdit = true;
            // Re-renders first so the drawer is visible, since this runs from OnAfterRender.
            StateHasChanged();
            if(!string.IsNullOrEmpty(GhgId))
            {
                // If no entry has this Id, ghg is null and Prepare gets the same null as the
                // new-entry branch, but with the Id.
                OtherLivestockGhg? ghg = projectOtherLivestockQuantification.Ghg.Where(c => c.Id == GhgId).FirstOrDefault();
                LivestockViewEdit.Prepare(ghg, "projectOtherLivestockQuantification", GhgId);
            }
            else 
            {
                LivestockViewEdit.Prepare(null, "projectOtherLivestockQuantification");
            }
        }
    }

    private async void OnActiveOtherLivestockGhgChange(OtherLivestockGhg livestockghg, bool isValidated)
    {
        if (isValidated)
        {
            // Only validated entries are moved to "pending"; others keep their status.
            livestockghg.Status = "pending";
        }
        int index = projectOtherLivestockQuantification.Ghg.FindIndex(d => d.Id == livestockghg.Id);
        // An entry whose Id is not in the list is neither stored nor saved.
        if (index != -1)
        {
            projectOtherLivestockQuantification.Ghg[index] = livestockghg;
            await OnSave();
        }
    }

    private async Task OnDeleteLivestock(OtherLivestockGhg ghg)
    {
        projectOtherLivestockQuantification.Ghg.Remove(ghg);
        await OnSave();
        // Recomputed after the save so removed entries' fields drop out of the selection.
        GetSelectedGHGField();
    }

    private async Task OnSave()
    {
        try
        {
            ProjectOtherLivestockQuantification pastquantification = JsonConvert.DeserializeObject<ProjectOtherLivestockQuantification>(quantification);
            // The diff is taken before the plan is overwritten below.
            List<PDRPChangedProperty> properties = LivestockGHGChangeHistory.GetChangedPropertyLivestockGhg("projectOtherLivestockQuantification", projectOtherLivestockQuantification.Ghg, pastquantification.Ghg);
            ProjectDesignReviewPlan.ProjectGhgQuantification.OtherLivestock = projectOtherLivestockQuantification;
            var response = await Mediatr.Send(new EditPdrpRequestCommand
            {
                Id = ProjectDesignReviewPlan.Id,
                PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                Data = new KeyValuePair<string, object>("ProjectOtherLivestockQuantification", ProjectDesignReviewPlan.ProjectGhgQuantification.OtherLivestock),
                Section = "projectGhgQuantification/otherLivestock"
            });
            if (!response.Data.IsSuccess)
            {
                // Throwing sends control to the catch, which skips the change record and success
                // message.
                throw new Exception("The server was unable to process this request. Please, try later.");
            }
            CreatePDRPChangeRecord(properties, "GHG", true);
            Toaster.Add("Your changes were submitted.", Severity.Success);
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            Toaster.Add("We were unable to process your submission. Please, try later.", Severity.Error);
        }
        // Runs after success or failure, so editability and the refresh request follow every save
        // attempt.
        isEditable = ProjectDesignReviewPlan.Status != "approved" && PmRole != "reviewer";
        RefreshPage.CallRequestRefresh();
    }

    public async void ProjectYearChange(int year)
    {
        await OnProjectYearsChange(year);
        // Refresh is requested only after the year change has been awaited.
        RefreshPage.CallRequestRefresh();
    }
}
