/*
 * Renders and edits the baseline potato GHG quantification of a project design review plan as a
 * Blazor component built in code. OnParametersSet takes the Potato section from the plan, keeps a
 * JSON snapshot of it, and points the working lists at either the average list or one of three
 * year lists. The year label in year decides which list potatoGhg (the list that gets edited) and
 * potatoGhgData (the list the table shows) refer to. Tab changes and drawer closes re-point those
 * lists. Row edits and deletes change the active list, and OnSave then diffs it against the
 * snapshot, sends the whole Potato section through Mediatr, records the change history and asks
 * the page to refresh.
 */
namespace BrideNex.Program.Manager.Client.Pages.PDRP.GHG;

using Zaldetor.Model.CFT.Misc;
using Zaldetor.Model.CFT.Potatos;
using Zaldetor.Model.Projects.PDRP;
using Zaldetor.Model.Projects.PDRP.GHG;
using BrideNex.Commons.Client.CFT.GHG;
using BrideNex.Commons.Client.CFT.GHG.Potato;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.ChangeHistory;
using BrideNex.Commons.Client.Helper;
using BrideNex.Commons.Client.Services;
using BrideNex.Commons.Client.Shared.Misc;
using BrideNex.Commons.Client.Shared.Projects;
using BrideNex.Shared.Responses.Base;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

public class BaselinePotatoQuantificationView : BasePDRPChangeRecord
{
    /// <summary>
    /// Set from the plan status and PmRole in OnParametersSet and again after every save, then
    /// passed down to the year selector, rows and drawer.
    /// </summary>
    private bool isEditable = false;
    [Inject] private ISnackbar Toaster { get; set; }
    private MudTabs tabs;
    [Inject] private NavigationManager NavigationManager { get; set; }
    [Inject] private IRefreshRequestService RefreshPage { get; set; }

    [Parameter]
    public string PmRole { get; set; } = string.Empty;
    [Parameter]
    public string GhgId { get; set; } = string.Empty;
    /// <summary>
    /// Replaced in OnParametersSet by the plan's own Potato object, so edits to its lists change
    /// the plan in place.
    /// </summary>
    BaselinePotatoQuantification baselinePotatoQuantification = new BaselinePotatoQuantification();
    /// <summary>
    /// Filled by the reference capture during rendering, so Prepare can only be called on it after
    /// the first render.
    /// </summary>
    PotatoGhgDrawer PotatoViewEdit = new PotatoGhgDrawer();
    /// <summary>
    /// Tab label that selects the active year list, always one of "Year 1", "Year 2" or "Year 3";
    /// the switch statements below match these exact strings.
    /// </summary>
    string year = "Year 1";
    /// <summary>
    /// The list currently being edited: AverageGhg, or Year1, Year2 or Year3 for the selected tab.
    /// </summary>
    List<PotatoGhg> potatoGhg {  get; set; } = new List<PotatoGhg>();
    /// <summary>
    /// Distinct fields used by the entries of potatoGhg, rebuilt by GetSelectedGHGField and handed
    /// to rows and the drawer.
    /// </summary>
    private List<GhgField> ghgSelectedField = new List<GhgField>();
    /// <summary>
    /// Bound two-way to the drawer's Open parameter, with OpenChanged writing the new state back.
    /// </summary>
    private bool viewPotatoEdit = false;
    private bool IsLoading { get; set; }
    /// <summary>
    /// JSON snapshot taken in OnParametersSet; OnSave deserializes it to get the pre-edit lists for
    /// the change history.
    /// </summary>
    string quantification = string.Empty;
    /// <summary>
    /// The list bound to the table; the table is rendered only while it has entries.
    /// </summary>
    List<PotatoGhg> potatoGhgData = new List<PotatoGhg>();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // When IsLoading is set, the overlay is emitted before the rest of the page and is not a
        // wrapper around it.
        if (IsLoading)
        {
            builder.OpenComponent<LoadingOverlay>(0);
            builder.CloseComponent();
        }

        builder.OpenComponent<MudGrid>(1);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(gridBuilder =>
        {
            gridBuilder.OpenComponent<MudItem>(3);
            gridBuilder.AddAttribute(4, "lg", 12);
            gridBuilder.AddAttribute(5, "ChildContent", (RenderFragment)(itemBuilder =>
            {
                itemBuilder.OpenComponent<MudText>(6);
                itemBuilder.AddAttribute(7, "Typo", Typo.h5);
                itemBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(textBuilder =>
                {
                    textBuilder.AddMarkupContent(9, "<b>Quantifying Baseline GHG - Potatos</b>");
                }));
                itemBuilder.CloseComponent();
            }));
            gridBuilder.CloseComponent();

            gridBuilder.OpenComponent<MudItem>(10);
            gridBuilder.AddAttribute(11, "lg", 12);
            gridBuilder.AddAttribute(12, "ChildContent", (RenderFragment)(itemBuilder =>
            {
                itemBuilder.OpenComponent<MudCheckBox<bool>>(13);
                itemBuilder.AddAttribute(14, "Class", "zaldetor-mud-checkbox");
                // Read-only here, so the average flag is shown but cannot be toggled on this page.
                itemBuilder.AddAttribute(15, "ReadOnly", true);
                itemBuilder.AddAttribute(16, "Value", baselinePotatoQuantification.UseAverage);
                itemBuilder.AddAttribute(17, "Color", Color.Primary);
                itemBuilder.AddAttribute(18, "ChildContent", (RenderFragment)(checkBuilder =>
                {
                    checkBuilder.AddMarkupContent(19, "Use average for 3 baseline years");
                }));
                itemBuilder.CloseComponent();
            }));
            gridBuilder.CloseComponent();

            gridBuilder.OpenComponent<MudItem>(20);
            gridBuilder.AddAttribute(21, "lg", 12);
            gridBuilder.AddAttribute(22, "ChildContent", (RenderFragment)(itemBuilder =>
            {
                itemBuilder.OpenComponent<BaselineGhgYearSelect>(23);
                itemBuilder.AddAttribute(24, "OnBaselineYearsChange", EventCallback.Factory.Create<int[]>(this, BaselineYearChange));
                itemBuilder.AddAttribute(25, "BaselineYears", ProjectDesignReviewPlan.BaselineGhgQuantification.BaselineYears);
                itemBuilder.AddAttribute(26, "IsEditable", isEditable);
                itemBuilder.CloseComponent();
            }));
            gridBuilder.CloseComponent();

            // The year tabs exist only when the average is not used, because with UseAverage a
            // single AverageGhg list is shown.
            if (!baselinePotatoQuantification.UseAverage)
            {
                var baselineYears = ProjectDesignReviewPlan.BaselineGhgQuantification.BaselineYears;
                bool isShowYear = baselineYears != null && baselineYears.Count() > 0;

                gridBuilder.OpenComponent<MudTabs>(27);
                gridBuilder.AddAttribute(28, "Class", "pa-4");
                gridBuilder.AddAttribute(29, "ActivePanelIndexChanged", EventCallback.Factory.Create<int>(this, ActivePanelChanged));
                gridBuilder.AddAttribute(30, "Elevation", 0);
                gridBuilder.AddAttribute(31, "Rounded", true);
                gridBuilder.AddAttribute(32, "ChildContent", (RenderFragment)(tabsBuilder =>
                {
                    // Always three tabs; when BaselineYears has entries, its first three values
                    // become the labels, otherwise they read "Year 1" to "Year 3".
                    for (int i = 0; i < 3; i++)
                    {
                        tabsBuilder.OpenComponent<MudTabPanel>(33);
                        tabsBuilder.AddAttribute(34, "Text", isShowYear ? baselineYears[i].ToString() : $"Year {i + 1}");
                        tabsBuilder.CloseComponent();
                    }
                }));
                gridBuilder.AddComponentReferenceCapture(35, value => tabs = (MudTabs)value);
                gridBuilder.CloseComponent();
            }
        }));
        builder.CloseComponent();

        if (potatoGhgData.Count > 0)
        {
            builder.OpenComponent<MudGrid>(36);
            builder.AddAttribute(37, "ChildContent", (RenderFragment)(gridBuilder =>
            {
                gridBuilder.OpenComponent<MudItem>(38);
                gridBuilder.AddAttribute(39, "lg", 12);
                gridBuilder.AddAttribute(40, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    itemBuilder.OpenComponent<MudTable<PotatoGhg>>(41);
                    itemBuilder.AddAttribute(42, "Class", "mt-5 ghg-table");
                    itemBuilder.AddAttribute(43, "Items", potatoGhgData);
                    itemBuilder.AddAttribute(44, "Hover", true);
                    itemBuilder.AddAttribute(45, "Elevation", 0);
                    itemBuilder.AddAttribute(46, "RowTemplate", (RenderFragment<PotatoGhg>)(context => rowBuilder =>
                    {
                        rowBuilder.OpenComponent<PotatoQuantification>(47);
                        // Breadcrumb title, e.g. entity "Farm", versions 2 and 1, tab "Year 2"
                        // gives "Farm V2.1 / GHG / Baseline / Potato / Year 2".
                        rowBuilder.AddAttribute(48, "BackTitle", $"{Project.TitleComponents.Entity} V{ProjectDesignReviewPlan.MajorVersion}.{ProjectDesignReviewPlan.MinorVersion} / GHG / Baseline / Potato / {(baselinePotatoQuantification.UseAverage ? "Annual Average" : year)}");
                        rowBuilder.AddAttribute(49, "OnDelete", EventCallback.Factory.Create<PotatoGhg>(this, OnDeletePotato));
                        rowBuilder.AddAttribute(50, "GhgSelectedField", ghgSelectedField);
                        rowBuilder.AddAttribute(51, "YearOption", (baselinePotatoQuantification.UseAverage ? "annualAverage" : year) ?? string.Empty);
                        rowBuilder.AddAttribute(52, "IsEditable", isEditable);
                        rowBuilder.AddAttribute(53, "ProjectDesignReviewPlan", ProjectDesignReviewPlan);
                        rowBuilder.AddAttribute(54, "BaseComponent", "baselinePotatoQuantification");
                        rowBuilder.AddAttribute(55, "Index", potatoGhgData.IndexOf(context) + 1);
                        // Takes the entry from potatoGhg at the row's position in potatoGhgData,
                        // so both lists must hold the same entries in the same order.
                        rowBuilder.AddAttribute(56, "PotatoGhg", potatoGhg[potatoGhgData.IndexOf(context)]);
                        rowBuilder.AddAttribute(57, "OnDrawerClose", EventCallback.Factory.Create(this, OnDrawerClose));
                        // The row reports an entry and whether it passed validation; the tuple is
                        // unpacked into OnActivePotatoGhgChange.
                        rowBuilder.AddAttribute(58, "OnActiveChange", EventCallback.Factory.Create<(PotatoGhg, bool)>(this, async e => await OnActivePotatoGhgChange(e.Item1, e.Item2)));
                        rowBuilder.CloseComponent();
                    }));
                    itemBuilder.AddAttribute(59, "PagerContent", (RenderFragment)(pagerBuilder =>
                    {
                        pagerBuilder.OpenComponent<MudTablePager>(60);
                        pagerBuilder.AddAttribute(61, "PageSizeOptions", new int[] { 5, 10, 20, 50 });
                        pagerBuilder.AddAttribute(62, "RowsPerPageString", "GHG - Potatos per page");
                        pagerBuilder.CloseComponent();
                    }));
                    itemBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        builder.OpenComponent<PotatoGhgDrawer>(63);
        builder.AddAttribute(64, "OnDrawerClose", EventCallback.Factory.Create(this, OnDrawerClose));
        // Same year key as the rows: "annualAverage" when averaging, else the tab label.
        builder.AddAttribute(65, "YearOption", (baselinePotatoQuantification.UseAverage ? "annualAverage" : year) ?? string.Empty);
        builder.AddAttribute(66, "OnDelete", EventCallback.Factory.Create<PotatoGhg>(this, OnDeletePotato));
        builder.AddAttribute(67, "IsShow", true);
        builder.AddAttribute(68, "GhgSelectedField", ghgSelectedField);
        builder.AddAttribute(69, "IsEditable", isEditable);
        builder.AddAttribute(70, "ProjectDesignReviewPlan", ProjectDesignReviewPlan);
        builder.AddAttribute(71, "FormAction", FormAction.Edit);
        builder.AddAttribute(72, "Open", viewPotatoEdit);
        builder.AddAttribute(73, "OpenChanged", EventCallback.Factory.Create<bool>(this, value => viewPotatoEdit = value));
        builder.AddComponentReferenceCapture(74, value => PotatoViewEdit = (PotatoGhgDrawer)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Maps a tab index to its year label and list and refreshes the field list; an index outside 0
    /// to 2 keeps the previous year and list.
    /// </summary>
    private void ActivePanelChanged(int index)
    {
        switch (index)
        {
            case 0:
                year = "Year 1";
                potatoGhg = baselinePotatoQuantification.Year1;
                break;
            case 1:
                year = "Year 2";
                potatoGhg = baselinePotatoQuantification.Year2;
                break;
            case 2:
                year = "Year 3";
                potatoGhg = baselinePotatoQuantification.Year3;
                break;
        }
        GetSelectedGHGField();

        // _index records which year potatoGhgData was last built for, so the table list is rebuilt
        // only when the tab really changes, e.g. moving from tab 0 to tab 1.
        if (_index != index)
        {
            isPotatoGhgDataInitialized = false;
            InitializeOrUpdatePotatoGhgData();
        }
    }

    /// <summary>
    /// Position of the year shown in the table: 0 to 2 for Year 1 to Year 3, or -1 for the average.
    /// </summary>
    int _index;
    /// <summary>
    /// Guard flag; callers clear it before calling InitializeOrUpdatePotatoGhgData to force a
    /// rebuild.
    /// </summary>
    bool isPotatoGhgDataInitialized = false;

    /// <summary>
    /// Points potatoGhgData at AverageGhg or at the list for the current year label and updates
    /// _index; it does nothing while the flag is still set.
    /// </summary>
    private void InitializeOrUpdatePotatoGhgData()
    {
        if (!isPotatoGhgDataInitialized)
        {
            if (baselinePotatoQuantification.UseAverage)
            {
                potatoGhgData = baselinePotatoQuantification.AverageGhg;
                _index = -1;
            }
            else
            {
                switch (year)
                {
                    case "Year 1":
                        _index = 0;
                        potatoGhgData = baselinePotatoQuantification.Year1;
                        break;
                    case "Year 2":
                        _index = 1;
                        potatoGhgData = baselinePotatoQuantification.Year2;
                        break;
                    case "Year 3":
                        _index = 2;
                        potatoGhgData = baselinePotatoQuantification.Year3;
                        break;
                    default:
                        break;
                }
            }

            isPotatoGhgDataInitialized = true;
        }
    }

    private void OnDrawerClose()
    {
        // Clearing the flag first forces the table list to be re-pointed at the current year's
        // list after the drawer is closed.
        isPotatoGhgDataInitialized = false;
        InitializeOrUpdatePotatoGhgData();
    }

    protected override void OnParametersSet()
    {
        // Takes the Potato object that is part of the plan and not a copy, so all later list edits
        // are edits to the plan.
        baselinePotatoQuantification = ProjectDesignReviewPlan.BaselineGhgQuantification.Potato;
        // Snapshot before any edit, later used as the "old" side of the change-history diff.
        quantification = JsonConvert.SerializeObject(baselinePotatoQuantification);
        if (baselinePotatoQuantification.UseAverage)
        {
            potatoGhg = baselinePotatoQuantification.AverageGhg;
        }
        else
        {
            // Keeps the tab the user had selected: the current year label is turned back into a
            // tab index with GetActiveYear.
            ActivePanelChanged(GetActiveYear(year));
        }
        // ActivePanelChanged skips the rebuild when the index is unchanged, so the flag is reset
        // here to re-point the table at the newly loaded object.
        isPotatoGhgDataInitialized = false;
        InitializeOrUpdatePotatoGhgData();
        // Editing is allowed only when the plan is not "approved" and the role is not "reviewer".
        isEditable = ProjectDesignReviewPlan.Status != "approved" && PmRole != "reviewer";
        GetSelectedGHGField();
    }

    private void GetSelectedGHGField()
    {
        ghgSelectedField = new List<GhgField>();
        // Flattens the Fields of every entry and keeps each value once, in first-seen order;
        // entries with [A, B] and [B, C] give [A, B, C].
        foreach (GhgField item in potatoGhg.Select(c => c.Fields).ToList().SelectMany(d => d).ToList())
        {
            if (!ghgSelectedField.Contains(item))
            {
                ghgSelectedField.Add(item);
            }
        }
    }

    protected override void OnAfterRender(bool firstRender)
    {
        // Runs only after the first render, because PotatoViewEdit is assigned by the reference
        // capture during rendering.
        if (firstRender)
        {
            NavigateToFormAction();
        }
    }

    private void NavigateToFormAction()
    {
        // A URL containing "/potato/" opens the drawer directly: with GhgId set it loads that
        // entry from the active list, and without it the drawer opens for a new entry.
        if (NavigationManager.Uri.Contains(@"/potato/"))
        {
            viewPotatoEdit = true;
            StateHasChanged();
            if (!string.IsNullOrEmpty(GhgId))
            {
                var data = potatoGhg.Where(c => c.Id == GhgId).FirstOrDefault();
                // Turned into a 1-based number for the title, so the second entry reads "Potato
                // Quantification 2".
                var index = potatoGhg.FindIndex(c => c.Id == GhgId);
                PotatoViewEdit.Prepare(data, $"{Project.TitleComponents.Entity} V{ProjectDesignReviewPlan.MajorVersion}.{ProjectDesignReviewPlan.MinorVersion} / GHG / Baseline / Potato / {(baselinePotatoQuantification.UseAverage ? "Annual Average" : year)} / Potato Quantification {index + 1}", "baselinePotatoQuantification", GhgId, false);
            }
            else
            {
                PotatoViewEdit.Prepare(null, $"{Project.TitleComponents.Entity} V{ProjectDesignReviewPlan.MajorVersion}.{ProjectDesignReviewPlan.MinorVersion} / GHG / Baseline / Potato / {(baselinePotatoQuantification.UseAverage ? "Annual Average" : year)} / Add New Potato Quantification", "baselinePotatoQuantification", null, false);
            }
        }
    }

    private void OnYearChange(string value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            baselinePotatoQuantification.UseAverage = false;
            year = value;
            ActivePanelChanged(GetActiveYear(year));
        }
    }

    /// <summary>
    /// A validated entry has its status reset to "pending" before it is stored; an entry whose Id
    /// is not in the active list is ignored and not saved.
    /// </summary>
    private async Task OnActivePotatoGhgChange(PotatoGhg potatoghg, bool isValidated)
    {
        if (isValidated)
        {
            potatoghg.Status = "pending";
        }

        var index = potatoGhg.FindIndex(d => d.Id == potatoghg.Id);
        if (index != -1)
        {
            potatoGhg[index] = potatoghg;
            await OnSave();
            StateHasChanged();
        }
    }

    /// <summary>
    /// Removes the entry with the same Id from the list for the current mode or year; First throws
    /// when no entry matches, and nothing here catches that.
    /// </summary>
    private async Task OnDeletePotato(PotatoGhg ghg)
    {
        if (baselinePotatoQuantification.UseAverage)
        {
            baselinePotatoQuantification.AverageGhg.Remove(baselinePotatoQuantification.AverageGhg.First(x => x.Id == ghg.Id));
        }
        else
        {
            switch (year)
            {
                case "Year 1":
                    baselinePotatoQuantification.Year1.Remove(baselinePotatoQuantification.Year1.First(x => x.Id == ghg.Id));
                    break;
                case "Year 2":
                    baselinePotatoQuantification.Year2.Remove(baselinePotatoQuantification.Year2.First(x => x.Id == ghg.Id));
                    break;
                case "Year 3":
                    baselinePotatoQuantification.Year3.Remove(baselinePotatoQuantification.Year3.First(x => x.Id == ghg.Id));
                    break;
                default:
                    break;
            }
        }
        // Saves first and then rebuilds the field list, so the shown fields match the remaining
        // entries.
        await OnSave();
        GetSelectedGHGField();
    }

    /// <summary>
    /// Writes the active list back into its slot, diffs it against the snapshot under a path like
    /// "baselinePotatoQuantification.year2", and sends the whole Potato section. Any failure,
    /// including an unsuccessful response, ends in the error toast, so callers never see an
    /// exception.
    /// </summary>
    private async Task OnSave()
    {
        try
        {
            var oldBaselinePotatoQuantification = JsonConvert.DeserializeObject<BaselinePotatoQuantification>(quantification);
            List<PotatoGhg> oldPotatoGhg = new List<PotatoGhg>();
            var pathSegment = string.Empty;
            if (baselinePotatoQuantification.UseAverage)
            {
                // potatoGhg is the list that rows and deletes changed, so assigning it stores
                // those edits in the slot that matches the current mode.
                baselinePotatoQuantification.AverageGhg = potatoGhg;
                oldPotatoGhg = oldBaselinePotatoQuantification.AverageGhg;
                pathSegment = "averageGhg";
            }
            else
            {
                switch (year)
                {
                    case "Year 1":
                        baselinePotatoQuantification.Year1 = potatoGhg;
                        oldPotatoGhg = oldBaselinePotatoQuantification.Year1;
                        pathSegment = "year1";
                        break;

                    case "Year 2":
                        baselinePotatoQuantification.Year2 = potatoGhg;
                        oldPotatoGhg = oldBaselinePotatoQuantification.Year2;
                        pathSegment = "year2";
                        break;

                    case "Year 3":
                        baselinePotatoQuantification.Year3 = potatoGhg;
                        oldPotatoGhg = oldBaselinePotatoQuantification.Year3;
                        pathSegment = "year3";
                        break;

                    default:
                        break;
                }
            }


            // The diff must be built before the plan is updated and the request is sent, because
            // both sides refer to the same list objects.
            var properties = PotatoGHGChangeHistory.GetChangedPropertyPotatoGhg($"baselinePotatoQuantification.{pathSegment}", potatoGhg, oldPotatoGhg);
            ProjectDesignReviewPlan.BaselineGhgQuantification.Potato = baselinePotatoQuantification;
            var response = await Mediatr.Send(new EditPdrpRequestCommand
            {
                Id = ProjectDesignReviewPlan.Id,
                PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                Data = new KeyValuePair<string, object>("BaselinePotatoQuantification", ProjectDesignReviewPlan.BaselineGhgQuantification.Potato),
                Section = "baselineGhgQuantification/potato"
            });

            if (!response.Data.IsSuccess)
            {
                // Thrown on purpose so an unsuccessful response follows the same path as other
                // failures and gets the error toast.
                throw new Exception("The server was unable to process this request. Please, try later.");
            };
            // Reached only after a successful response, so change history is recorded only for
            // saves the server accepted.
            CreatePDRPChangeRecord(properties, "GHG", true);
            Toaster.Add("Your changes were submitted.", Severity.Success);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
            Toaster.Add("We were unable to process your submission. Please, try later.", Severity.Error);
        }
        // Recomputed after every save, whether it worked or not, in case the plan status has
        // changed.
        isEditable = ProjectDesignReviewPlan.Status != "approved" && PmRole != "reviewer";
        RefreshPage.CallRequestRefresh();
    }

    /// <summary>
    /// Shows the loading overlay while the base class applies the new baseline years for the
    /// current averaging mode, then asks the page to refresh and clears the flag.
    /// </summary>
    public async Task BaselineYearChange(int[] years)
    {
        IsLoading = true;
        await OnBaselineYearsChange(years, baselinePotatoQuantification.UseAverage);
        RefreshPage.CallRequestRefresh();
        IsLoading = false;
    }
}
