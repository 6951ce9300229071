/*
 * Shows and edits the baseline livestock GHG entries of a project design review plan, either as
 * one averaged list or as three per-year lists chosen by tabs. OnParametersSet takes the plan's
 * OtherLivestock model, keeps a JSON snapshot of it, and points two list fields at the active
 * list: livestockGhg for edits and saves, and livestockGhgData for the table rows. Tab clicks,
 * drawer closes and deletes re-point or refresh these lists, and every edit goes through OnSave.
 * OnSave writes the list back, diffs it against the snapshot for the change history, and sends the
 * section to the server through MediatR. The render tree is built by hand and holds a loading
 * overlay, a read-only average flag, a baseline-year selector, the tabs, a paged table and an edit
 * drawer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zaldetor.Model.CFT.Misc;
using Zaldetor.Model.CFT.OtherLivestock;
using Zaldetor.Model.Projects.PDRP;
using Zaldetor.Model.Projects.PDRP.GHG;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.CFT.GHG;
using BrideNex.Commons.Client.CFT.GHG.Livestock;
using BrideNex.Commons.Client.Forms.Projects.ChangeHistory;
using BrideNex.Commons.Client.Helper;
using BrideNex.Commons.Client.Services;
using BrideNex.Commons.Client.Shared.Misc;
using BrideNex.Commons.Client.Shared.Projects;
using BrideNex.Shared.Responses.Base;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Newtonsoft.Json;

namespace BrideNex.Program.Manager.Client.Pages.PDRP.GHG;

/// <summary>
/// Uses ProjectDesignReviewPlan, Mediatr, OnBaselineYearsChange, GetActiveYear and
/// CreatePDRPChangeRecord from the base class; ProjectDesignReviewPlan must already be set when
/// parameters arrive.
/// </summary>
public class BaselineLivestockQuantificationView : BasePDRPChangeRecord
{
    [Inject] private ISnackbar Toaster { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private IRefreshRequestService RefreshPage { get; set; } = null!;


    /// <summary>
    /// Replaced in OnParametersSet by the plan's own OtherLivestock object, so changes to its lists
    /// also change the plan's model before any save.
    /// </summary>
    private BaselineOtherLivestockQuantification baselineLivestockQuantification =
        new BaselineOtherLivestockQuantification();


    /// <summary>
    /// This placeholder is overwritten by the reference captured while rendering, so Prepare calls
    /// only reach the real drawer after the first render.
    /// </summary>
    private LivestockGhgDrawer LivestockViewEdit = new LivestockGhgDrawer();
    [Parameter] public string PmRole { get; set; } = string.Empty;
    [Parameter] public string GhgId { get; set; } = string.Empty;
    private bool isEditable;
    private bool viewLivestockEdit;
    private MudTabs tabs = null!;
    /// <summary>
    /// Records which list livestockGhgData currently holds: -1 for the average list, 0 to 2 for the
    /// year lists.
    /// </summary>
    private int _index;
    /// <summary>
    /// While true, InitializeOrUpdateLivestockGhgData does nothing; callers clear it to force the
    /// table list to be taken again.
    /// </summary>
    private bool isLivestockGhgDataInitialized;
    private bool IsLoading { get; set; }
    /// <summary>
    /// Holds the tab label, not the history path segment; the switches in this class only match
    /// "Year 1", "Year 2" and "Year 3".
    /// </summary>
    private string year = "Year 1";
    /// <summary>
    /// The list that edits, status changes and saves work on; OnSave writes it back into the slot
    /// for the current mode and year.
    /// </summary>
    private List<OtherLivestockGhg> livestockGhg { get; set; } = new List<OtherLivestockGhg>();
    /// <summary>
    /// Distinct fields used across the active entries, rebuilt by GetSelectedGHGField and passed to
    /// each row and to the drawer.
    /// </summary>
    private List<GhgField> ghgSelectedField = new List<GhgField>();
    /// <summary>
    /// JSON snapshot of the model taken in OnParametersSet; OnSave deserializes it as the earlier
    /// state to diff against.
    /// </summary>
    private string quantification = string.Empty;

    /// <summary>
    /// Sequence numbers are fixed literals, so the diffing of Blazor can match elements across
    /// renders, including the ones inside conditional branches.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Drawn ahead of the grid while BaselineYearChange is awaiting the base-class year update.
        if (IsLoading)
        {
            builder.OpenComponent<LoadingOverlay>(0);
            builder.CloseComponent();
        }

        builder.OpenComponent<MudGrid>(1);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(3);
            grid.AddAttribute(4, "lg", 12);
            grid.AddAttribute(5, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudText>(6);
                item.AddAttribute(7, "Typo", Typo.h5);
                item.AddAttribute(8, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddMarkupContent(9, "<b>Quantifying Baseline GHG - Livestocks</b>");
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(11);
            grid.AddAttribute(12, "lg", 12);
            grid.AddAttribute(13, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudCheckBox<bool>>(14);
                item.AddAttribute(15, "Class", "zaldetor-mud-checkbox");
                item.AddAttribute(16, "ReadOnly", true);
                // Read-only, so the average mode can only be shown here and not switched.
                item.AddAttribute(17, "Value", baselineLivestockQuantification.UseAverage);
                item.AddAttribute(18, "Color", Color.Primary);
                item.AddAttribute(19, "ChildContent", (RenderFragment)(label =>
                {
                    label.AddContent(20, "Use average for 3 baseline years");
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(22);
            grid.AddAttribute(23, "lg", 12);
            grid.AddAttribute(24, "ChildContent", (RenderFragment)(item =>
            {
                // Year changes from this selector go to BaselineYearChange, which passes them to
                // the base class together with the current average flag.
                item.OpenComponent<BaselineGhgYearSelect>(25);
                item.AddAttribute(26, "OnBaselineYearsChange",
                    EventCallback.Factory.Create<int[]>(this, BaselineYearChange));
                item.AddAttribute(27, "BaselineYears", ProjectDesignReviewPlan.BaselineGhgQuantification.BaselineYears);
                item.AddAttribute(28, "IsEditable", isEditable);
                item.CloseComponent();
            }));
            grid.CloseComponent();

            // Tabs appear only in per-year mode; in average mode the table shows the single
            // averaged list.
            if (!baselineLivestockQuantification.UseAverage)
            {
                bool isShowYear = false;
                // When baseline years exist, the three tab labels are the first three of them, for
                // example 2019, 2020 and 2021; otherwise they fall back to "Year 1" to "Year 3".
                if (ProjectDesignReviewPlan.BaselineGhgQuantification.BaselineYears != null &&
                    ProjectDesignReviewPlan.BaselineGhgQuantification.BaselineYears.Count() > 0)
                {
                    isShowYear = true;
                }

                // The panels have no content of their own; switching tabs only calls
                // ActivePanelChanged, which swaps the list the table shows.
                grid.OpenComponent<MudTabs>(29);
                grid.AddAttribute(30, "Class", "pa-4");
                grid.AddAttribute(31, "ActivePanelIndexChanged",
                    EventCallback.Factory.Create<int>(this, ActivePanelChanged));
                grid.AddAttribute(32, "Elevation", 0);
                grid.AddAttribute(33, "Rounded", true);
                grid.AddAttribute(34, "ChildContent", (RenderFragment)(tabsContent =>
                {
                    tabsContent.OpenComponent<MudTabPanel>(35);
                    tabsContent.AddAttribute(36, "Text", isShowYear
                        ? ProjectDesignReviewPlan.BaselineGhgQuantification.BaselineYears![0].ToString()
                        : "Year 1");
                    tabsContent.CloseComponent();

                    tabsContent.OpenComponent<MudTabPanel>(38);
                    tabsContent.AddAttribute(39, "Text", isShowYear
                        ? ProjectDesignReviewPlan.BaselineGhgQuantification.BaselineYears![1].ToString()
                        : "Year 2");
                    tabsContent.CloseComponent();

                    tabsContent.OpenComponent<MudTabPanel>(41);
                    tabsContent.AddAttribute(42, "Text", isShowYear
                        ? ProjectDesignReviewPlan.BaselineGhgQuantification.BaselineYears![2].ToString()
                        : "Year 3");
                    tabsContent.CloseComponent();
                }));
                grid.AddComponentReferenceCapture(43, value => tabs = (MudTabs)value);
                grid.CloseComponent();
            }
        }));
        builder.CloseComponent();

        // With an empty active list no table or pager is drawn at all, only the drawer below.
        if (livestockGhgData.Count > 0)
        {
            builder.OpenComponent<MudGrid>(44);
            builder.AddAttribute(45, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(46);
                grid.AddAttribute(47, "lg", 8);
                grid.AddAttribute(48, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudTable<OtherLivestockGhg>>(49);
                    item.AddAttribute(50, "Class", "mt-5 ghg-table");
                    item.AddAttribute(51, "Items", livestockGhgData);
                    item.AddAttribute(52, "Hover", true);
                    item.AddAttribute(53, "Elevation", 0);
                    item.AddAttribute(54, "RowTemplate", (RenderFragment<OtherLivestockGhg>)(context => row =>
                    {
                        row.OpenComponent<LivestockQuantification>(55);
                        row.AddAttribute(56, "OnDelete",
                            EventCallback.Factory.Create<OtherLivestockGhg>(this, OnDeleteLivestock));
                        row.AddAttribute(57, "GhgSelectedField", ghgSelectedField);
                        row.AddAttribute(58, "IsEditable", isEditable);
                        row.AddAttribute(59, "ProjectDesignReviewPlan", ProjectDesignReviewPlan);
                        row.AddAttribute(60, "BaseComponent", "baselineLivestockQuantification");
                        // One-based position shown on the row, for example 3 for the third item;
                        // IndexOf scans the list once per row.
                        row.AddAttribute(61, "Index", livestockGhgData.IndexOf(context) + 1);
                        // Looks up the row in livestockGhg by its position in livestockGhgData,
                        // which relies on both lists holding the same items in the same order, as
                        // they do when both were taken from the same year list.
                        row.AddAttribute(62, "OtherLivestockGhg", livestockGhg[livestockGhgData.IndexOf(context)]);
                        row.AddAttribute(63, "OnDrawerClose", EventCallback.Factory.Create(this, OnDrawerClose));
                        row.AddAttribute(64, "OnActiveChange",
                            EventCallback.Factory.Create<(OtherLivestockGhg, bool)>(this,
                                async e => await OnActiveLivestockGhgChange(e.Item1, e.Item2)));
                        row.CloseComponent();
                    }));
                    item.AddAttribute(65, "PagerContent", (RenderFragment)(pager =>
                    {
                        pager.OpenComponent<MudTablePager>(66);
                        pager.AddAttribute(67, "PageSizeOptions", new int[] { 5, 10, 20, 50 });
                        pager.AddAttribute(68, "RowsPerPageString", "GHG - Livestocks per page");
                        pager.CloseComponent();
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
        }

        // The drawer is always in the tree; viewLivestockEdit and the OpenChanged callback
        // together keep its open state two-way.
        builder.OpenComponent<LivestockGhgDrawer>(69);
        builder.AddAttribute(70, "OnDrawerClose", EventCallback.Factory.Create(this, OnDrawerClose));
        builder.AddAttribute(71, "OnDelete", EventCallback.Factory.Create<OtherLivestockGhg>(this, OnDeleteLivestock));
        builder.AddAttribute(72, "IsShow", true);
        builder.AddAttribute(73, "GhgSelectedField", ghgSelectedField);
        builder.AddAttribute(74, "IsEditable", isEditable);
        builder.AddAttribute(75, "ProjectDesignReviewPlan", ProjectDesignReviewPlan);
        builder.AddAttribute(76, "FormAction", FormAction.Edit);
        builder.AddAttribute(77, "Open", viewLivestockEdit);
        builder.AddAttribute(78, "OpenChanged", EventCallback.Factory.Create<bool>(this, value =>
        {
            viewLivestockEdit = value;
        }));
        // Captures the live drawer instance that NavigateToFormAction later prepares.
        builder.AddComponentReferenceCapture(79, value => LivestockViewEdit = (LivestockGhgDrawer)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Runs on every parameter update and resets the lists, the snapshot, the edit right and the
    /// field list from the plan.
    /// </summary>
    protected override void OnParametersSet()
    {
        baselineLivestockQuantification = ProjectDesignReviewPlan.BaselineGhgQuantification.OtherLivestock!;
        // The snapshot is taken again only here, so several saves without a parameter update all
        // diff against this same earlier state.
        quantification = JsonConvert.SerializeObject(baselineLivestockQuantification);

        if (baselineLivestockQuantification.UseAverage)
        {
            livestockGhg = baselineLivestockQuantification.AverageGhg;
        }
        else
        {
            // In per-year mode the kept year label picks the list again, so a parameter update
            // stays on the same tab.
            ActivePanelChanged(GetActiveYear(year));
        }

        // Cleared after ActivePanelChanged so the table list is always taken again here, even when
        // the tab index did not change.
        isLivestockGhgDataInitialized = false;
        InitializeOrUpdateLivestockGhgData();
        // Editing is allowed unless the plan status is "approved" or the role is "reviewer".
        isEditable = ProjectDesignReviewPlan.Status != "approved" &&
                     PmRole != "reviewer";

        GetSelectedGHGField();
    }

    /// <summary>
    /// Flattens the Fields of every active entry and keeps each one once, in order of first
    /// appearance, using List.Contains to decide what counts as already added; an empty active list
    /// gives an empty result.
    /// </summary>
    private void GetSelectedGHGField()
    {
        ghgSelectedField = new List<GhgField>();

        var allFields = livestockGhg.Select(c => c.Fields).ToList().SelectMany(d => d).ToList();
        foreach (var f in allFields)
        {
            if (!ghgSelectedField.Contains(f))
            {
                ghgSelectedField.Add(f);
            }
        }
    }

    private List<OtherLivestockGhg> livestockGhgData = new List<OtherLivestockGhg>();

    /// <summary>
    /// Deep-link handling waits for the first render because the drawer reference only exists after
    /// it.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        if (firstRender)
        {
            NavigateToFormAction();
        }
    }

    private void NavigateToFormAction()
    {
        // A URI with "/livestock/" opens the drawer: with GhgId it edits the matching entry of the
        // active list, and without it the drawer is prepared with no entry.
        if (NavigationManager.Uri.Contains("/livestock/"))
        {
            viewLivestockEdit = true;
            StateHasChanged();
            if (!string.IsNullOrEmpty(GhgId))
            {
                // If no entry has that Id, FirstOrDefault gives null and that null is passed to
                // Prepare.
                var ghg = livestockGhg.Where(c => c.Id == GhgId).FirstOrDefault();

                LivestockViewEdit.Prepare(ghg!,
                    "baselineLivestockQuantification", GhgId,false);
            }
            else
            {
                LivestockViewEdit.Prepare(null!,
                    "baselineLivestockQuantification", null,false);
            }
        }
    }

    /// <summary>
    /// Maps a tab index to a year label and list, for example 1 gives "Year 2" and Year2; any other
    /// index leaves year and livestockGhg as they were, though the fields are still rebuilt.
    /// </summary>
    private void ActivePanelChanged(int index)
    {
        switch (index)
        {
            case 0:
                year = "Year 1";
                livestockGhg = baselineLivestockQuantification.Year1;
                break;
            case 1:
                year = "Year 2";
                livestockGhg = baselineLivestockQuantification.Year2;
                break;
            case 2:
                year = "Year 3";
                livestockGhg = baselineLivestockQuantification.Year3;
                break;
        }

        GetSelectedGHGField();

        // The table list is reloaded only when the tab differs from the one already shown, which
        // _index tracks.
        if (_index != index)
        {
            isLivestockGhgDataInitialized = false;
            InitializeOrUpdateLivestockGhgData();
        }
    }

    /// <summary>
    /// Reads year rather than a tab index, so callers must set year first; an unmatched label
    /// leaves livestockGhgData and _index unchanged but still marks the data as loaded.
    /// </summary>
    private void InitializeOrUpdateLivestockGhgData()
    {
        if (!isLivestockGhgDataInitialized)
        {
            if (baselineLivestockQuantification.UseAverage)
            {
                livestockGhgData = baselineLivestockQuantification.AverageGhg;
                _index = -1;
            }
            else
            {
                switch (year)
                {
                    case "Year 1":
                        _index = 0;
                        livestockGhgData = baselineLivestockQuantification.Year1;
                        break;
                    case "Year 2":
                        _index = 1;
                        livestockGhgData = baselineLivestockQuantification.Year2;
                        break;
                    case "Year 3":
                        _index = 2;
                        livestockGhgData = baselineLivestockQuantification.Year3;
                        break;
                }
            }

            isLivestockGhgDataInitialized = true;
        }
    }

    /// <summary>
    /// A non-empty label turns off average mode on the shared model and switches to that year's tab
    /// list; an empty or null label changes nothing.
    /// </summary>
    private void OnYearChange(string value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            baselineLivestockQuantification.UseAverage = false;
            year = value;
            ActivePanelChanged(GetActiveYear(year));
        }
    }

    /// <summary>
    /// Removes the entry from the list for the current mode and year, then saves and rebuilds the
    /// field list from livestockGhg.
    /// </summary>
    private async Task OnDeleteLivestock(OtherLivestockGhg ghg)
    {
        if (baselineLivestockQuantification.UseAverage)
        {
            baselineLivestockQuantification.AverageGhg.Remove(ghg);
        }
        else
        {
            switch (year)
            {
                case "Year 1":
                    baselineLivestockQuantification.Year1.Remove(ghg);
                    break;
                case "Year 2":
                    baselineLivestockQuantification.Year2.Remove(ghg);
                    break;
                case "Year 3":
                    baselineLivestockQuantification.Year3.Remove(ghg);
                    break;
            }
        }

        await OnSave();
        GetSelectedGHGField();
    }

    /// <summary>
    /// A validated entry is set back to "pending" before saving; the entry is matched by Id in
    /// livestockGhg, and when no Id matches nothing is replaced or saved.
    /// </summary>
    private async Task OnActiveLivestockGhgChange(OtherLivestockGhg livestockghg, bool isValidated)
    {
        if (isValidated)
        {
            livestockghg.Status = "pending";
        }

        int indexToUpdate = livestockGhg.FindIndex(d => d.Id == livestockghg.Id);
        if (indexToUpdate != -1)
        {
            livestockGhg[indexToUpdate] = livestockghg;
            await OnSave();
            StateHasChanged();
        }
    }

    /// <summary>
    /// The outcome is shown only in a toast: any failure, including a request the server reports as
    /// unsuccessful, is caught here, and the edit right is reset and a page refresh requested
    /// whatever the result.
    /// </summary>
    private async Task OnSave()
    {
        // This local holds the history path segment ("year1", "averageGhg"), while the year field
        // still holds the tab label ("Year 1") used by the switch below.
        string? pathSegment = string.Empty;
        try
        {
            // Rebuilds the pre-edit model from the snapshot, so the matching clone list below is
            // the earlier state of the same slot.
            var quantificationClone =
                JsonConvert.DeserializeObject<BaselineOtherLivestockQuantification>(quantification)!;

            List<OtherLivestockGhg> ghgClone = new List<OtherLivestockGhg>();

            // Picks the slot for the current mode and year; with an unmatched year label no slot
            // is written, the clone stays empty and the path ends in a bare dot.
            if (baselineLivestockQuantification.UseAverage)
            {
                baselineLivestockQuantification.AverageGhg = livestockGhg;
                ghgClone = quantificationClone.AverageGhg;
                pathSegment = "averageGhg";
            }
            else
            {
                switch (this.year)
                {
                    case "Year 1":
                        baselineLivestockQuantification.Year1 = livestockGhg;
                        ghgClone = quantificationClone.Year1;
                        pathSegment = "year1";
                        break;
                    case "Year 2":
                        baselineLivestockQuantification.Year2 = livestockGhg;
                        ghgClone = quantificationClone.Year2;
                        pathSegment = "year2";
                        break;
                    case "Year 3":
                        baselineLivestockQuantification.Year3 = livestockGhg;
                        ghgClone = quantificationClone.Year3;
                        pathSegment = "year3";
                        break;
                }
            }

            // The history path joins a fixed prefix with the segment, for example
            // "baselineOtherLivestockQuantification.year2" on the second year tab.
            var properties =
                LivestockGHGChangeHistory.GetChangedPropertyLivestockGhg(
                    "baselineOtherLivestockQuantification." + pathSegment, livestockGhg,
                    ghgClone);

            // Writes the model back into the plan before sending, so the request carries the
            // updated section.
            ProjectDesignReviewPlan.BaselineGhgQuantification.OtherLivestock = baselineLivestockQuantification;

            var result = await Mediatr.Send(
                new EditPdrpRequestCommand()
                {
                    Id = ProjectDesignReviewPlan.Id,
                    PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                    Data = new KeyValuePair<string, object?>("BaselineOtherLivestockQuantification",
                        ProjectDesignReviewPlan.BaselineGhgQuantification.OtherLivestock),
                    Section = "baselineGhgQuantification/otherLivestock"
                });
            // An unsuccessful result becomes an exception so it takes the same error toast path as
            // a failed call.
            if (!result.Data.IsSuccess)
            {
                throw new Exception("The server was unable to process this request. Please, try later.");
            }

            // Runs only after a successful send, so failed saves leave no change record.
            CreatePDRPChangeRecord(properties, "GHG", true);
            Toaster.Add("Your changes were submitted.", Severity.Success);
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            Toaster.Add("We were unable to process your submission. Please, try later.", Severity.Error);
        }

        isEditable = ProjectDesignReviewPlan.Status != "approved" && PmRole != "reviewer";
        RefreshPage.CallRequestRefresh();
    }


    /// <summary>
    /// The loading overlay is shown while the base class applies the new baseline years, then a
    /// page refresh is requested.
    /// </summary>
    public async Task BaselineYearChange(int[] years)
    {
        IsLoading = true;
        await OnBaselineYearsChange(years, baselineLivestockQuantification.UseAverage);

        RefreshPage.CallRequestRefresh();
        IsLoading = false;
    }

    /// <summary>
    /// Takes the table list again from the model for the current mode and year, so the table shows
    /// what the drawer changed.
    /// </summary>
    private void OnDrawerClose()
    {
        isLivestockGhgDataInitialized = false;
        InitializeOrUpdateLivestockGhgData();
    }
}
