/*
 * Renders and edits the baseline rice GHG quantification of a project design review plan. The data
 * holds one list of rice entries for each of three baseline years, plus an annual-average list.
 * OnParametersSet copies the plan's rice object, snapshots it as JSON and picks the active list.
 * Tab changes and drawer closes then switch which list feeds the table, through ActivePanelChanged
 * and InitializeOrUpdateRiceGhgData. Row and drawer callbacks edit or delete entries, and each of
 * them ends in OnSave, which writes the working list back, diffs it against the snapshot for
 * change history and sends the whole rice object through the mediator.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zaldetor.Model.CFT.Misc;
using Zaldetor.Model.CFT.Rices;
using Zaldetor.Model.Projects.PDRP;
using Zaldetor.Model.Projects.PDRP.GHG;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.ChangeHistory;
using BrideNex.Commons.Client.Helper;
using BrideNex.Commons.Client.Services;
using BrideNex.Shared.Responses.Base;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Newtonsoft.Json;

namespace BrideNex.Program.Manager.Client.Pages.PDRP.GHG;
/// <summary>
/// Builds its markup by hand in BuildRenderTree and inherits the plan, project, mediator and
/// change-record helpers from its base class.
/// </summary>
public class BaselineRiceQuantificationView : BrideNex.Commons.Client.Shared.Projects.BasePDRPChangeRecord
{
    [Inject] private ISnackbar Toaster { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private IRefreshRequestService RefreshPage { get; set; } = null!;
    [Parameter] public string PmRole { get; set; } = string.Empty;
    [Parameter] public string GhgId { get; set; } = string.Empty;
    /// <summary>
    /// Replaced in OnParametersSet by the plan's own rice object, so edits made here change the
    /// plan's data in place.
    /// </summary>
    private BaselineRiceQuantification baselineRiceQuantification = new BaselineRiceQuantification();
    /// <summary>
    /// Overwritten by the reference captured when the drawer renders; NavigateToFormAction relies
    /// on that captured instance.
    /// </summary>
    private BrideNex.Commons.Client.CFT.GHG.Rice.RiceGhgDrawer RiceViewEdit = new BrideNex.Commons.Client.CFT.GHG.Rice.RiceGhgDrawer();
    private bool isEditable;
    private bool viewRiceEdit;
    /// <summary>
    /// The year label ("Year 1" to "Year 3") is the key that every switch in this class uses to
    /// pick the active year list.
    /// </summary>
    private string year = "Year 1";
    /// <summary>
    /// Working list for the active year or average; saves, row lookups and the selected-field list
    /// all read it.
    /// </summary>
    private List<RiceGhg> riceGhg { get; set; } = new List<RiceGhg>();
    private List<GhgField> ghgSelectedField = new List<GhgField>();
    /// <summary>
    /// JSON snapshot taken in OnParametersSet; OnSave deserializes it to get the previous values
    /// for change history.
    /// </summary>
    private string quantification = string.Empty;
    /// <summary>
    /// The list shown in the table, reloaded only when isRiceGhgDataInitialized is cleared.
    /// </summary>
    private List<RiceGhg> riceGhgData = new List<RiceGhg>();
    private MudTabs tabs = null!;
    private bool IsLoading { get; set; } = false;
    /// <summary>
    /// Tab index of the list now in riceGhgData, or -1 for the average list, so that any tab click
    /// afterwards counts as a change.
    /// </summary>
    private int _index = 0;

    /// <summary>
    /// Sequence numbers stay fixed per call site so Blazor's diff can match the same frames between
    /// renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (IsLoading)
        {
            builder.OpenComponent<BrideNex.Commons.Client.Shared.Misc.LoadingOverlay>(0);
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
                item.AddAttribute(8, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(9, "<b>Quantifying Baseline GHG - Rices</b>")));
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
                item.AddAttribute(17, "Value", baselineRiceQuantification.UseAverage);
                item.AddAttribute(18, "Color", Color.Primary);
                item.AddAttribute(19, "ChildContent", (RenderFragment)(label => label.AddContent(20, "Use average for 3 baseline years")));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(22);
            grid.AddAttribute(23, "lg", 12);
            grid.AddAttribute(24, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<BrideNex.Commons.Client.CFT.GHG.BaselineGhgYearSelect>(25);
                item.AddAttribute(26, "OnBaselineYearsChange", EventCallback.Factory.Create<int[]>(this, BaselineYearChange));
                item.AddAttribute(27, "BaselineYears", ProjectDesignReviewPlan.BaselineGhgQuantification.BaselineYears);
                item.AddAttribute(28, "IsEditable", isEditable);
                item.CloseComponent();
            }));
            grid.CloseComponent();

            // Year tabs appear only when averaging is off; with averaging on, the table shows the
            // average list alone.
            if (!baselineRiceQuantification.UseAverage)
            {
                var baselineYears = ProjectDesignReviewPlan.BaselineGhgQuantification.BaselineYears;
                // When the plan has baseline years, its first three values label the tabs;
                // otherwise the labels fall back to "Year 1" to "Year 3".
                bool isShowYear = baselineYears != null && baselineYears.Length > 0;

                grid.OpenComponent<MudTabs>(29);
                grid.AddAttribute(30, "Class", "pa-4");
                grid.AddAttribute(31, "ActivePanelIndexChanged", EventCallback.Factory.Create<int>(this, ActivePanelChanged));
                grid.AddAttribute(32, "Elevation", 0);
                grid.AddAttribute(33, "Rounded", true);
                grid.AddAttribute(34, "ChildContent", (RenderFragment)(panels =>
                {
                    panels.OpenComponent<MudTabPanel>(35);
                    panels.AddAttribute(36, "Text", !isShowYear ? "Year 1" : baselineYears![0].ToString());
                    panels.CloseComponent();

                    panels.OpenComponent<MudTabPanel>(38);
                    panels.AddAttribute(39, "Text", !isShowYear ? "Year 2" : baselineYears![1].ToString());
                    panels.CloseComponent();

                    panels.OpenComponent<MudTabPanel>(41);
                    panels.AddAttribute(42, "Text", !isShowYear ? "Year 3" : baselineYears![2].ToString());
                    panels.CloseComponent();
                }));
                // Captures the tabs instance after render; the field is null until then.
                grid.AddComponentReferenceCapture(43, value => tabs = (MudTabs)value);
                grid.CloseComponent();
            }
        }));
        builder.CloseComponent();

        // The table is left out entirely when the active list is empty, but the drawer below still
        // renders.
        if (riceGhgData.Count > 0)
        {
            builder.OpenComponent<MudGrid>(44);
            builder.AddAttribute(45, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(46);
                grid.AddAttribute(47, "lg", 12);
                grid.AddAttribute(48, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudTable<RiceGhg>>(49);
                    item.AddAttribute(50, "Class", "mt-5 ghg-table");
                    item.AddAttribute(51, "Items", riceGhgData);
                    item.AddAttribute(52, "Hover", true);
                    item.AddAttribute(53, "Elevation", 0);
                    item.AddAttribute(54, "RowTemplate", (RenderFragment<RiceGhg>)(context => row =>
                    {
                        row.OpenComponent<RiceQuantification>(55);
                        // The breadcrumb ends in "Annual Average" or in the year label, e.g. "...
                        // / Rice / Year 2".
                        row.AddAttribute(56, "BackTitle", $"{Project.TitleComponents.Entity} V{ProjectDesignReviewPlan.MajorVersion}.{ProjectDesignReviewPlan.MinorVersion} / GHG / Baseline / Rice / {(baselineRiceQuantification.UseAverage ? "Annual Average" : year)}");
                        row.AddAttribute(57, "OnDelete", EventCallback.Factory.Create<RiceGhg>(this, OnDeleteRice));
                        row.AddAttribute(58, "GhgSelectedField", ghgSelectedField);
                        row.AddAttribute(59, "YearOption", baselineRiceQuantification.UseAverage ? "annualAverage" : year);
                        row.AddAttribute(60, "IsEditable", isEditable);
                        row.AddAttribute(61, "ProjectDesignReviewPlan", ProjectDesignReviewPlan);
                        row.AddAttribute(62, "BaseComponent", "baselineRiceQuantification");
                        // Index is the 1-based display number: the third row in riceGhgData gets
                        // 3.
                        row.AddAttribute(63, "Index", riceGhgData.IndexOf(context) + 1);
                        // Takes the entry at the same position in riceGhg, so riceGhg must be in
                        // the same order as riceGhgData and at least as long.
                        row.AddAttribute(64, "RiceGhg", riceGhg[riceGhgData.IndexOf(context)]);
                        row.AddAttribute(65, "OnDrawerClose", EventCallback.Factory.Create(this, OnDrawerClose));
                        // The tuple carries the edited entry and whether it passed validation.
                        row.AddAttribute(66, "OnActiveChange", EventCallback.Factory.Create<(RiceGhg, bool)>(this, async e => await OnActiveRiceGhgChange(e.Item1, e.Item2)));
                        row.CloseComponent();
                    }));
                    item.AddAttribute(67, "PagerContent", (RenderFragment)(pager =>
                    {
                        pager.OpenComponent<MudTablePager>(68);
                        pager.AddAttribute(69, "PageSizeOptions", new int[] { 5, 10, 20, 50 });
                        pager.AddAttribute(70, "RowsPerPageString", "GHG - Rices per page");
                        pager.CloseComponent();
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
        }

        // The drawer always renders so its reference can be captured; Open decides whether it
        // shows, and OpenChanged writes the state back to viewRiceEdit.
        builder.OpenComponent<BrideNex.Commons.Client.CFT.GHG.Rice.RiceGhgDrawer>(71);
        builder.AddAttribute(72, "OnDrawerClose", EventCallback.Factory.Create(this, OnDrawerClose));
        builder.AddAttribute(73, "YearOption", baselineRiceQuantification.UseAverage ? "annualAverage" : year);
        builder.AddAttribute(74, "OnDelete", EventCallback.Factory.Create<RiceGhg>(this, OnDeleteRice));
        builder.AddAttribute(75, "IsShow", true);
        builder.AddAttribute(76, "GhgSelectedField", ghgSelectedField);
        builder.AddAttribute(77, "IsEditable", isEditable);
        builder.AddAttribute(78, "ProjectDesignReviewPlan", ProjectDesignReviewPlan);
        builder.AddAttribute(79, "FormAction", FormAction.Edit);
        builder.AddAttribute(80, "Open", viewRiceEdit);
        builder.AddAttribute(81, "OpenChanged", EventCallback.Factory.Create<bool>(this, value => viewRiceEdit = value));
        builder.AddComponentReferenceCapture(82, value => RiceViewEdit = (BrideNex.Commons.Client.CFT.GHG.Rice.RiceGhgDrawer)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Maps a tab index to its year label and working list, then rebuilds the field list from that
    /// list.
    /// </summary>
    private void ActivePanelChanged(int index)
    {
        switch (index)
        {
            case 0:
                year = "Year 1";
                riceGhg = baselineRiceQuantification.Year1;
                break;

            case 1:
                year = "Year 2";
                riceGhg = baselineRiceQuantification.Year2;
                break;

            case 2:
                year = "Year 3";
                riceGhg = baselineRiceQuantification.Year3;
                break;

            default:
                break;
        }
        GetSelectedGHGField();

        // The table list is reloaded only when the index differs from the one already loaded.
        // Example: _index 0, click tab 2 gives year "Year 3" and riceGhg Year3, then riceGhgData
        // Year3 and _index 2. An index outside 0 to 2 leaves the year unchanged but still reloads
        // for that year.
        if(_index != index)
        {

            isRiceGhgDataInitialized = false; // Reset the flag
            InitializeOrUpdateRiceGhgData();

        }
    }

    private bool isRiceGhgDataInitialized = false;

    /// <summary>
    /// Does nothing while the flag is set, so every caller clears the flag first to force a reload.
    /// </summary>
    private void InitializeOrUpdateRiceGhgData()
    {
        if (!isRiceGhgDataInitialized)
        {
            // The average list takes priority over any year label.
            if (baselineRiceQuantification.UseAverage)
            {
                riceGhgData = baselineRiceQuantification.AverageGhg;
                _index = -1;
            }
            else
            {
                switch (year)
                {
                    case "Year 1":
                        _index = 0;
                        riceGhgData = baselineRiceQuantification.Year1;
                        break;

                    case "Year 2":
                        _index = 1;
                        riceGhgData = baselineRiceQuantification.Year2;
                        break;

                    case "Year 3":
                        _index = 2;
                        riceGhgData = baselineRiceQuantification.Year3;
                        break;

                    // An unknown year label leaves riceGhgData and _index unchanged, yet the flag
                    // is still set below.
                    default:
                        break;
                }
            }

            isRiceGhgDataInitialized = true; // Set the flag
        }
    }

    /// <summary>
    /// Reloads the table list after the drawer closes so additions or edits made in the drawer
    /// appear in the table.
    /// </summary>
    private void OnDrawerClose()
    {
        isRiceGhgDataInitialized = false;
        InitializeOrUpdateRiceGhgData();
    }


    /// <summary>
    /// Runs each time parameters arrive, so the snapshot and the active list are rebuilt from the
    /// plan each time.
    /// </summary>
    protected override void OnParametersSet()
    {
        baselineRiceQuantification = ProjectDesignReviewPlan.BaselineGhgQuantification.Rice;
        // The snapshot has to come before any edit, because OnSave diffs against it.
        quantification = JsonConvert.SerializeObject(baselineRiceQuantification);
        if (baselineRiceQuantification.UseAverage)
        {
            riceGhg = baselineRiceQuantification.AverageGhg;
        }
        else
        {
            // Keeps the current year label and reselects its list from the fresh rice object.
            ActivePanelChanged(GetActiveYear(year));
        }
        isRiceGhgDataInitialized = false;
        InitializeOrUpdateRiceGhgData();
        // Editing is allowed only when the plan is not "approved" and the role is not "reviewer".
        isEditable = ProjectDesignReviewPlan.Status != "approved" && PmRole != "reviewer" ? true : false;
        GetSelectedGHGField();
    }

    /// <summary>
    /// Flattens the Fields of every entry in riceGhg into one list in first-seen order, skipping
    /// any field for which Contains already finds a match.
    /// </summary>
    private void GetSelectedGHGField()
    {
        ghgSelectedField = new List<GhgField>() { };
        foreach (var i in riceGhg.Select(c => c.Fields).ToList().SelectMany(d => d).ToList())
        {
            if (!ghgSelectedField.Contains(i))
            {
                ghgSelectedField.Add(i);
            }
        }
    }

    /// <summary>
    /// Runs only after the first render, because the drawer reference in RiceViewEdit is captured
    /// during rendering.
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
        // A URI containing "/rice/" opens the drawer directly, either on one existing entry or on
        // a new one.
        if (NavigationManager.Uri.Contains("/rice/"))
        {
            viewRiceEdit = true;
            StateHasChanged();

            if (!string.IsNullOrEmpty(GhgId))
            {
                var data = riceGhg.Where(c => c.Id == GhgId).FirstOrDefault();
                // The title shows position plus one: a GhgId that matches the third entry gives
                // "Rice Quantification 3". With no match, data is null and the title reads "Rice
                // Quantification 0".
                int index = riceGhg.FindIndex(c => c.Id == GhgId);
                RiceViewEdit.Prepare(data, title: $"{Project.TitleComponents.Entity} V{ProjectDesignReviewPlan.MajorVersion}.{ProjectDesignReviewPlan.MinorVersion} / GHG / Baseline / Rice / {(baselineRiceQuantification.UseAverage ? "Annual Average" : year)} / Rice Quantification {index + 1}",
                                                    fieldName: "baselineRiceQuantification", id: GhgId);
            }
            else
            {
                RiceViewEdit.Prepare(null, title: $"{Project.TitleComponents.Entity} V{ProjectDesignReviewPlan.MajorVersion}.{ProjectDesignReviewPlan.MinorVersion} / GHG / Baseline / Rice / {(baselineRiceQuantification.UseAverage ? "Annual Average" : year)} / Add New Rice Quantification",
                                             fieldName: "baselineRiceQuantification");
            }
        }
    }

    /// <summary>
    /// Ignores empty values; otherwise it turns averaging off and switches to the panel that
    /// GetActiveYear gives for the label.
    /// </summary>
    private void OnYearChange(string value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            baselineRiceQuantification.UseAverage = false;
            year = value;
            ActivePanelChanged(GetActiveYear(year));
        }
    }

    /// <summary>
    /// Marks a validated entry "pending", replaces the entry with the same Id in riceGhg and saves.
    /// When no entry has that Id, nothing is saved.
    /// </summary>
    async Task OnActiveRiceGhgChange(RiceGhg riceghg, bool isValidated)
    {
        if (isValidated)
        {
            riceghg.Status = "pending";
        }
        int index = riceGhg.FindIndex(c => c.Id == riceghg.Id);
        if (index != -1)
        {
            riceGhg[index] = riceghg;
            await OnSave();
            StateHasChanged();
        }
    }

    /// <summary>
    /// Removes the entry from the active slot list. First throws when no entry matches, so the Id
    /// must be in that list. riceGhg usually refers to that same list object, so the save that
    /// follows sends the shortened list.
    /// </summary>
    async Task OnDeleteRice(RiceGhg ghg)
    {
        if (baselineRiceQuantification.UseAverage)
        {
            baselineRiceQuantification.AverageGhg.Remove(baselineRiceQuantification.AverageGhg.First(x => x.Id == ghg.Id));
        }
        else
        {
            switch (year)
            {
                case "Year 1":
                    baselineRiceQuantification.Year1.Remove(baselineRiceQuantification.Year1.First(x => x.Id == ghg.Id));
                    break;

                case "Year 2":
                    baselineRiceQuantification.Year2.Remove(baselineRiceQuantification.Year2.First(x => x.Id == ghg.Id));
                    break;

                case "Year 3":
                    baselineRiceQuantification.Year3.Remove(baselineRiceQuantification.Year3.First(x => x.Id == ghg.Id));
                    break;

                default:
                    break;
            }
        }
        await OnSave();
        // Rebuilds the field list, because removing an entry can drop fields.
        GetSelectedGHGField();
    }

    /// <summary>
    /// Any failure, including a server reply that is not successful, ends in the error toast
    /// instead of propagating. Editability, page refresh and re-render happen in both outcomes.
    /// </summary>
    private async Task OnSave()
    {
        try
        {
            var deserializePreviousValue = JsonConvert.DeserializeObject<BaselineRiceQuantification>(quantification);
            List<RiceGhg> previousData = new List<RiceGhg>();
            string pathSegment = string.Empty;
            if (baselineRiceQuantification.UseAverage)
            {
                // Writes the working list back into the active slot before the whole rice object
                // is sent. pathSegment becomes the property path used in the change history.
                baselineRiceQuantification.AverageGhg = riceGhg;
                // Previous values come from the snapshot, not from the live object that was just
                // overwritten.
                previousData = deserializePreviousValue.AverageGhg;
                pathSegment = "averageGhg";
            }
            else
            {
                switch (year)
                {
                    case "Year 1":
                        baselineRiceQuantification.Year1 = riceGhg;
                        previousData = deserializePreviousValue.Year1;
                        pathSegment = "year1";
                        break;

                    case "Year 2":
                        baselineRiceQuantification.Year2 = riceGhg;
                        previousData = deserializePreviousValue.Year2;
                        pathSegment = "year2";
                        break;

                    case "Year 3":
                        baselineRiceQuantification.Year3 = riceGhg;
                        previousData = deserializePreviousValue.Year3;
                        pathSegment = "year3";
                        break;

                    default:
                        break;
                }
            }

            // The path gets the active slot name, e.g. "baselineRiceQuantification.year2". With an
            // unknown year label it stays "baselineRiceQuantification." and the previous list is
            // empty.
            List<PDRPChangedProperty> properties = RiceGHGChangeHistory.GetChangedPropertyRiceGhg($"baselineRiceQuantification.{pathSegment}", riceGhg, previousData);
            // Puts the rice object back on the plan so that the sent data and later renders use
            // it.
            ProjectDesignReviewPlan.BaselineGhgQuantification.Rice = baselineRiceQuantification;
            var result = await Mediatr!.Send(new EditPdrpRequestCommand()
            {
                Id = ProjectDesignReviewPlan.Id,
                PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                Data = new KeyValuePair<string, object>("BaselineRiceQuantification", ProjectDesignReviewPlan.BaselineGhgQuantification.Rice),
                Section = $"baselineGhgQuantification/rice"
            });

            if (!result.Data.IsSuccess)
            {
                // Thrown so the catch below shows the same error toast used for other failures.
                throw new Exception("The server was unable to process this request. Please, try later.");
            }
            // The change record is written only after the server reports success.
            CreatePDRPChangeRecord(properties, "GHG", true);
            Toaster.Add("Your changes were submitted.", Severity.Success);
        }
        catch (Exception err)
        {
            Console.WriteLine(err);
            Toaster.Add("We were unable to process your submission. Please, try later.", Severity.Error);
        }
        isEditable = ProjectDesignReviewPlan.Status != "approved" && PmRole != "reviewer" ? true : false;
        RefreshPage.CallRequestRefresh();
        StateHasChanged();
    }

    /// <summary>
    /// The overlay flag brackets the base-class update. Blazor re-renders an async event handler at
    /// its first await, so the overlay shows while the update runs.
    /// </summary>
    public async Task BaselineYearChange(int[] years)
    {
        IsLoading = true;
        await OnBaselineYearsChange(years, baselineRiceQuantification.UseAverage);
        RefreshPage.CallRequestRefresh();
        IsLoading = false;
    }
}
