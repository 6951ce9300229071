/*
 * Backs a Razor view that lists and edits the beef entries of a project plan's baseline GHG
 * quantification, working either on the annual-average list or on one of three yearly lists.
 * OnParametersSet loads the beef section from the plan, keeps a JSON snapshot of it and picks the
 * active list. Tab clicks and year picks go through ActivePanelChanged, which sets year and
 * beefGhg and rebuilds the field set. Edits and deletes end in OnSave, which writes beefGhg back,
 * diffs it against the snapshot for change history, sends the whole beef section through MediatR
 * and requests a page refresh.
 */
using Zaldetor.Model.CFT.Beefs;
using Zaldetor.Model.CFT.Misc;
using Zaldetor.Model.Projects;
using Zaldetor.Model.Projects.PDRP;
using Zaldetor.Model.Projects.PDRP.GHG;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.ChangeHistory;
using BrideNex.Commons.Client.Helper;
using BrideNex.Commons.Client.Services;
using MediatR;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Newtonsoft.Json;

namespace BrideNex.Program.Manager.Client.Pages.PDRP.GHG;

public partial class BaselineBeefQuantificationView : Commons.Client.Shared.Projects.BasePDRPChangeRecord
{
    [Inject] private ISnackbar Toaster { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private IRefreshRequestService RefreshPage { get; set; }

    private bool IsLoading { get; set; }

    [Parameter]
    public string PmRole { get; set; } = string.Empty;

    [Parameter]
    public bool IsEditable { get; set; } = true;

    [Parameter]
    public string GhgId { get; set; } = string.Empty;

    /// <summary>
    /// Replaced by the plan's beef section on every parameter set, so the new instance here only
    /// serves until then.
    /// </summary>
    private BaselineBeefQuantification baselineBeefQuantification = new BaselineBeefQuantification();
    private Commons.Client.CFT.GHG.Beef.BeefGhgDrawer BeefViewEdit = new Commons.Client.CFT.GHG.Beef.BeefGhgDrawer();
    /// <summary>
    /// Acts as the key for every year switch below, and only the exact labels "Year 1", "Year 2"
    /// and "Year 3" select a list.
    /// </summary>
    private string year = "Year 1";

    /// <summary>
    /// Holds the same list reference as the chosen year or average list, so removing from that list
    /// in OnDeleteBeef also changes what this shows.
    /// </summary>
    private List<BeefGhg> beefGhg { get; set; } = new List<BeefGhg>();
    private List<GhgField> ghgSelectedField = new List<GhgField>();
    /// <summary>
    /// Set only in OnParametersSet, so each OnSave diffs against the state at the last parameter
    /// set and not against the previous save.
    /// </summary>
    private string quantification = string.Empty;
    private bool isEditable = false;
    private bool viewBeefEdit = false;
    private MudTabs tabs = null!;

    /// <summary>
    /// Indexes 0 to 2 map to the three years, and any other index leaves year and beefGhg as they
    /// were but still rebuilds the field set.
    /// </summary>
    private void ActivePanelChanged(int index)
    {
        switch (index)
        {
            case 0:
                year = "Year 1";
                beefGhg = baselineBeefQuantification.Year1;
                break;
            case 1:
                year = "Year 2";
                beefGhg = baselineBeefQuantification.Year2;
                break;
            case 2:
                year = "Year 3";
                beefGhg = baselineBeefQuantification.Year3;
                break;

            default:
                break;
        }
        GetSelectedGHGField();

        // Reloads the table list only on a real tab change: with _index at 0, clicking tab 1 loads
        // Year 2, while clicking tab 0 again does nothing.
        if (_index != index)
        {
            isBeefGhgDataInitialized = false;
            InitializeOrUpdateBeefGhgData();
        }
    }

    protected override void OnParametersSet()
    {
        baselineBeefQuantification = ProjectDesignReviewPlan.BaselineGhgQuantification.Beef;
        quantification = JsonConvert.SerializeObject(baselineBeefQuantification);
        if (baselineBeefQuantification.UseAverage)
        {
            beefGhg = baselineBeefQuantification.AverageGhg;
        }
        else
        {
            // When averaging is off, the current year label picks the tab and list through
            // ActivePanelChanged.
            ActivePanelChanged(GetActiveYear(year));
        }

        // Forces a reload because the plan's beef section may be a new object after parameters
        // change.
        isBeefGhgDataInitialized = false;
        InitializeOrUpdateBeefGhgData();

        // Editing is turned off when the plan is approved or the role is reviewer.
        isEditable = ProjectDesignReviewPlan.Status != "approved" && PmRole != "reviewer";
        GetSelectedGHGField();
    }

    /// <summary>
    /// Records the last loaded list: -1 for the average list, 0 to 2 for the years.
    /// </summary>
    private int _index;
    private bool isBeefGhgDataInitialized = false;
    /// <summary>
    /// The list the table is bound to, kept apart from beefGhg so that reloads happen only through
    /// InitializeOrUpdateBeefGhgData.
    /// </summary>
    private List<BeefGhg> beefGhgData = new List<BeefGhg>();
    private void InitializeOrUpdateBeefGhgData()
    {
        // Guard so repeated calls do not swap the list the table is bound to. Callers (each
        // parameter set among them) clear the flag to force a reload.
        if (!isBeefGhgDataInitialized)
        {
            if (baselineBeefQuantification.UseAverage)
            {
                beefGhgData = baselineBeefQuantification.AverageGhg;
                _index = -1;
            }
            else
            {
                // A year label outside the three cases leaves beefGhgData and _index unchanged,
                // yet the flag is still set below.
                switch (year)
                {
                    case "Year 1":
                        _index = 0;
                        beefGhgData = baselineBeefQuantification.Year1;
                        break;
                    case "Year 2":
                        _index = 1;
                        beefGhgData = baselineBeefQuantification.Year2;
                        break;
                    case "Year 3":
                        _index = 2;
                        beefGhgData = baselineBeefQuantification.Year3;
                        break;
                }
            }

            isBeefGhgDataInitialized = true;
        }
    }

    /// <summary>
    /// Reloads after the drawer closes so the table picks up entries changed there.
    /// </summary>
    private void OnDrawerClose()
    {
        isBeefGhgDataInitialized = false;
        InitializeOrUpdateBeefGhgData();
    }

    /// <summary>
    /// Collects each field once across all entries, using GhgField equality: entries with fields
    /// [A, B] and [B, C] give [A, B, C].
    /// </summary>
    private void GetSelectedGHGField()
    {
        ghgSelectedField = new List<GhgField>();

        var allFields = beefGhg.Select(c => c.Fields).ToList().SelectMany(d => d).ToList();
        foreach (var item in allFields)
        {
            if (!ghgSelectedField.Contains(item))
            {
                ghgSelectedField.Add(item);
            }
        }
    }

    /// <summary>
    /// Deep links into the drawer are handled once, after the first render.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        if (firstRender)
        {
            NavigateToFormAction();
        }
    }

    /// <summary>
    /// Opens the drawer when the URI contains "/beef/". With a GhgId the matching entry is edited,
    /// and the title counts from 1, so the entry at position 0 is "Beef Quantification 1". If no
    /// entry matches, beef is null and the number shown is 0.
    /// </summary>
    private void NavigateToFormAction()
    {
        if (NavigationManager.Uri.Contains("/beef/"))
        {
            viewBeefEdit = true;
            StateHasChanged();
            if (!string.IsNullOrEmpty(GhgId))
            {
                var beef = beefGhg.Where(c => c.Id == GhgId).FirstOrDefault();
                var index = beefGhg.FindIndex(c => c.Id == GhgId);
                BeefViewEdit.Prepare(beef, $"{Project.TitleComponents.Entity} V{ProjectDesignReviewPlan.MajorVersion}.{ProjectDesignReviewPlan.MinorVersion} / GHG / Baseline / Beef / {(baselineBeefQuantification.UseAverage ? "Annual Average" : year)} / Beef Quantification {index + 1}", "baselineBeefQuantification", GhgId);
            }
            else
            {
                // Without an id, the drawer opens empty to add a new entry under the current year
                // or the average.
                BeefViewEdit.Prepare(null, $"{Project.TitleComponents.Entity} V{ProjectDesignReviewPlan.MajorVersion}.{ProjectDesignReviewPlan.MinorVersion} / GHG / Baseline / Beef / {(baselineBeefQuantification.UseAverage ? "Annual Average" : year)} / Add New Beef Quantification", "baselineBeefQuantification");
            }
        }
    }

    /// <summary>
    /// Choosing a year always leaves average mode, and an empty value is ignored.
    /// </summary>
    private void OnYearChange(string value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            baselineBeefQuantification.UseAverage = false;
            year = value;
            ActivePanelChanged(GetActiveYear(year));
        }
    }

    /// <summary>
    /// A validated entry is marked "pending", then swapped in by Id. An Id not found in beefGhg
    /// means nothing is saved.
    /// </summary>
    private async Task OnActiveBeefGhgChange(BeefGhg beefghg, bool isValidated)
    {
        if (isValidated)
        {
            beefghg.Status = "pending";
        }

        var index = beefGhg.FindIndex(d => d.Id == beefghg.Id);
        if (index != -1)
        {
            beefGhg[index] = beefghg;
            await OnSave();
            StateHasChanged();
        }
    }

    private async Task OnDeleteBeef(BeefGhg ghg)
    {
        if (baselineBeefQuantification.UseAverage)
        {
            // First throws if no entry has the id, and that happens before OnSave is reached, so
            // nothing is sent.
            baselineBeefQuantification.AverageGhg.Remove(baselineBeefQuantification.AverageGhg.First(x => x.Id == ghg.Id));
        }
        else
        {
            switch (year)
            {
                case "Year 1":
                    baselineBeefQuantification.Year1.Remove(baselineBeefQuantification.Year1.First(c => c.Id == ghg.Id));
                    break;
                case "Year 2":
                    baselineBeefQuantification.Year2.Remove(baselineBeefQuantification.Year2.First(c => c.Id == ghg.Id));
                    break;
                case "Year 3":
                    baselineBeefQuantification.Year3.Remove(baselineBeefQuantification.Year3.First(c => c.Id == ghg.Id));
                    break;
            }
        }

        await OnSave();
        GetSelectedGHGField();
    }

    /// <summary>
    /// Writes beefGhg into the list chosen by average mode or year, then builds the change list
    /// before the send so that it compares against the snapshot and not against the newly sent
    /// data.
    /// </summary>
    private async Task OnSave()
    {
        try
        {
            // The snapshot gives the old values for the list that is being saved.
            BaselineBeefQuantification savedData = JsonConvert.DeserializeObject<BaselineBeefQuantification>(quantification);
            List<BeefGhg> oldBeefGHGList = new();
            string pathSegment = string.Empty;

            if (baselineBeefQuantification.UseAverage)
            {
                baselineBeefQuantification.AverageGhg = beefGhg;
                oldBeefGHGList = savedData.AverageGhg;
                pathSegment = "averageGhg";
            }
            else
            {
                switch (year)
                {
                    case "Year 1":
                        baselineBeefQuantification.Year1 = beefGhg;
                        oldBeefGHGList = savedData.Year1;
                        pathSegment = "year1";
                        break;
                    case "Year 2":
                        baselineBeefQuantification.Year2 = beefGhg;
                        oldBeefGHGList = savedData.Year2;
                        pathSegment = "year2";
                        break;
                    case "Year 3":
                        baselineBeefQuantification.Year3 = beefGhg;
                        oldBeefGHGList = savedData.Year3;
                        pathSegment = "year3";
                        break;
                }
            }

            // The path names the saved list, for example "baselineBeefQuantification.year2", and
            // is paired with the new and old lists.
            var properties = BeefGHGChangeHistory.GetChangedPropertyBeefGhg($"baselineBeefQuantification.{pathSegment}", beefGhg, oldBeefGHGList);

            // The whole beef section is sent, not only the list that changed.
            ProjectDesignReviewPlan.BaselineGhgQuantification.Beef = baselineBeefQuantification;
            var response = await Mediatr.Send(new EditPdrpRequestCommand
            {
                Id = ProjectDesignReviewPlan.Id,
                PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                Data = new KeyValuePair<string, object>("BaselineBeefQuantification", ProjectDesignReviewPlan.BaselineGhgQuantification.Beef),
                Section = "baselineGhgQuantification/beef"
            });

            if (!response.Data.IsSuccess)
            {
                // Throwing sends a rejected response to the same catch as transport errors, so the
                // user sees one error toast.
                throw new Exception("The server was unable to process this request. Please, try later.");
            }

            // Change history is recorded only after the server accepts the edit.
            CreatePDRPChangeRecord(properties, "GHG");

            Toaster.Add("Your changes were submitted.", Severity.Success);
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            Toaster.Add("We were unable to process your submission. Please, try later.", Severity.Error);
        }

        // Runs after success or failure alike, as does the refresh request below.
        isEditable = ProjectDesignReviewPlan.Status != "approved" && PmRole != "reviewer";

        RefreshPage.CallRequestRefresh();
    }

    /// <summary>
    /// Sets IsLoading around the base year update, passing the current average flag, then asks the
    /// page to refresh.
    /// </summary>
    public async Task BaselineYearChange(int[] years)
    {
        IsLoading = true;

        await OnBaselineYearsChange(years, baselineBeefQuantification.UseAverage);

        RefreshPage.CallRequestRefresh();
        IsLoading = false;
    }

}
