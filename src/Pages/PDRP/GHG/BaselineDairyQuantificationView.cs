/*
 * Shows and edits the dairy part of a plan's baseline GHG quantification, as a Blazor component
 * whose markup is built by hand in BuildRenderTree. OnParametersSet takes the dairy quantification
 * from the plan, keeps a JSON snapshot of it, and picks the working list: the average list when
 * UseAverage is set, otherwise the list for the year held in `year`. Two list fields follow that
 * choice: dairyGhg is the list that edits, deletes and saves act on, while dairyGhgData feeds the
 * table and is reassigned only when isDairyGhgDataInitialized has been cleared. Row edits and
 * deletes end in OnSave, which writes the working list back, sends an edit command through
 * MediatR, records the properties that changed against the snapshot, and asks the page to refresh.
 */
using Zaldetor.Model.CFT.Dairys;
using Zaldetor.Model.CFT.Misc;
using Zaldetor.Model.Projects.PDRP;
using Zaldetor.Model.Projects.PDRP.GHG;
using BrideNex.Commons.Client.CFT.GHG;
using BrideNex.Commons.Client.CFT.GHG.Dairy;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.ChangeHistory;
using BrideNex.Commons.Client.Helper;
using BrideNex.Commons.Client.Services;
using BrideNex.Commons.Client.Shared.Misc;
using BrideNex.Commons.Client.Shared.Projects;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Newtonsoft.Json;

namespace BrideNex.Program.Manager.Client.Pages.PDRP.GHG
{
    public class BaselineDairyQuantificationView : BasePDRPChangeRecord
    {
        #region Class Variable    
        [Inject] private ISnackbar Toaster { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject] private IRefreshRequestService RefreshPage { get; set; }
        /// <summary>
        /// Compared with "reviewer" when isEditable is computed, so a reviewer role always gets a
        /// read-only view.
        /// </summary>
        [Parameter] public string PmRole { get; set; } = string.Empty;
        [Parameter] public string GhgId { get; set; } = string.Empty;
        /// <summary>
        /// OnParametersSet replaces this with the plan's own dairy object, so changes made here
        /// through it reach the plan's BaselineGhgQuantification.Dairy as well.
        /// </summary>
        private BaselineDairyQuantification baselineDairyQuantification = new BaselineDairyQuantification();
        /// <summary>
        /// False when the plan status is "approved" or PmRole is "reviewer"; it is passed to the
        /// year select, to every table row and to the drawer.
        /// </summary>
        private bool isEditable = false;
        /// <summary>
        /// Bound to the drawer's Open parameter; NavigateToFormAction sets it to true and the
        /// drawer's OpenChanged callback writes the new value back.
        /// </summary>
        private bool viewDairyEdit = false;
        /// <summary>
        /// Working list for the current selection, either the average list or one of Year1 to
        /// Year3. Rows take their item from it, the selected-field list is built from it, and
        /// OnSave writes it back into the quantification.
        /// </summary>
        private List<DairyGhg> dairyGhg { get; set; } = new List<DairyGhg>();
        /// <summary>
        /// List bound to the table's Items; it only changes inside InitializeOrUpdateDairyGhgData.
        /// </summary>
        private List<DairyGhg> dairyGhgData = new List<DairyGhg>();
        /// <summary>
        /// Replaced by the component reference captured when the drawer renders;
        /// NavigateToFormAction calls Prepare on it.
        /// </summary>
        private DairyGhgDrawer? DairyViewEdit = new DairyGhgDrawer();
        /// <summary>
        /// Key that the switches on year compare against: "Year 1", "Year 2" or "Year 3". Any other
        /// value matches no case, so the year lists stay unselected.
        /// </summary>
        private string year = "Year 1";
        /// <summary>
        /// Distinct fields used across every item in dairyGhg; it is rebuilt by
        /// GetSelectedGHGField.
        /// </summary>
        List<GhgField> ghgSelectedField = new List<GhgField>();
        private MudTabs tabs;
        /// <summary>
        /// JSON snapshot of the quantification as last received in OnParametersSet; OnSave
        /// deserializes it to get the old list for change tracking.
        /// </summary>
        private string quantification = string.Empty;
        /// <summary>
        /// Which list dairyGhgData was last loaded from: -1 for the average list, 0 to 2 for Year1
        /// to Year3.
        /// </summary>
        private int _index;
        private bool isDairyGhgDataInitialized;
        /// <summary>
        /// True only while BaselineYearChange is running, which renders the loading overlay in
        /// front of the grid.
        /// </summary>
        private bool IsLoading { get; set; }
        #endregion
        #region Method

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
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
                        text.AddMarkupContent(9, "<b>Quantifying Baseline GHG - Dairys</b>")));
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
                    // The checkbox is read-only and only reflects UseAverage; nothing in this
                    // component sets UseAverage to true.
                    item.AddAttribute(17, "Value", baselineDairyQuantification.UseAverage);
                    item.AddAttribute(18, "Color", Color.Primary);
                    item.AddAttribute(19, "ChildContent", (RenderFragment)(label =>
                        label.AddMarkupContent(20, "Use average for 3 baseline years")));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(22);
                grid.AddAttribute(23, "lg", 12);
                grid.AddAttribute(24, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<BaselineGhgYearSelect>(25);
                    item.AddAttribute(26, "OnBaselineYearsChange", EventCallback.Factory.Create<int[]>(this, BaselineYearChange));
                    item.AddAttribute(27, "BaselineYears", ProjectDesignReviewPlan.BaselineGhgQuantification.BaselineYears);
                    item.AddAttribute(28, "IsEditable", isEditable);
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                // Year tabs appear only when averaging is off, because the average list has no
                // per-year split.
                if (!baselineDairyQuantification.UseAverage)
                {
                    var baselineYears = ProjectDesignReviewPlan.BaselineGhgQuantification.BaselineYears;
                    // When the plan has baseline years, the tabs are labelled with the first three
                    // of them, for example 2019, 2020 and 2021. Otherwise they fall back to "Year
                    // 1" to "Year 3". The labels only change the text, because ActivePanelChanged
                    // maps tab 0, 1 and 2 to Year1, Year2 and Year3 whatever the labels say.
                    bool isShowYear = baselineYears != null && baselineYears.Count() > 0;

                    grid.OpenComponent<MudTabs>(29);
                    grid.AddAttribute(30, "Class", "pa-4");
                    grid.AddAttribute(31, "ActivePanelIndexChanged", EventCallback.Factory.Create<int>(this, ActivePanelChanged));
                    grid.AddAttribute(32, "Elevation", 0);
                    grid.AddAttribute(33, "Rounded", true);
                    grid.AddAttribute(34, "ChildContent", (RenderFragment)(panels =>
                    {
                        panels.OpenComponent<MudTabPanel>(35);
                        panels.AddAttribute(36, "Text", isShowYear ? baselineYears[0].ToString() : "Year 1");
                        panels.CloseComponent();

                        panels.OpenComponent<MudTabPanel>(38);
                        panels.AddAttribute(39, "Text", isShowYear ? baselineYears[1].ToString() : "Year 2");
                        panels.CloseComponent();

                        panels.OpenComponent<MudTabPanel>(41);
                        panels.AddAttribute(42, "Text", isShowYear ? baselineYears[2].ToString() : "Year 3");
                        panels.CloseComponent();
                    }));
                    grid.AddComponentReferenceCapture(43, value => tabs = (MudTabs)value);
                    grid.CloseComponent();
                }
            }));
            builder.CloseComponent();

            // The table is left out completely when the selected list is empty.
            if (dairyGhgData.Count > 0)
            {
                builder.OpenComponent<MudGrid>(44);
                builder.AddAttribute(45, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudItem>(46);
                    grid.AddAttribute(47, "lg", 12);
                    grid.AddAttribute(48, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudTable<DairyGhg>>(49);
                        item.AddAttribute(50, "Class", "mt-5 ghg-table");
                        item.AddAttribute(51, "Items", dairyGhgData);
                        item.AddAttribute(52, "Hover", true);
                        item.AddAttribute(53, "Elevation", 0);
                        item.AddAttribute(54, "RowTemplate", (RenderFragment<DairyGhg>)(context => row =>
                        {
                            row.OpenComponent<DairyQuantification>(55);
                            // Breadcrumb title for the row: entity, plan version, then "Annual
                            // Average" or the current year key.
                            row.AddAttribute(56, "BackTitle", $"{Project.TitleComponents.Entity} V{ProjectDesignReviewPlan.MajorVersion}.{ProjectDesignReviewPlan.MinorVersion} / GHG / Baseline / Dairy / {(baselineDairyQuantification.UseAverage ? "Annual Average" : year)}");
                            row.AddAttribute(57, "OnDelete", EventCallback.Factory.Create<DairyGhg>(this, OnDeleteDairy));
                            row.AddAttribute(58, "GhgSelectedField", ghgSelectedField);
                            row.AddAttribute(59, "YearOption", (baselineDairyQuantification.UseAverage ? "annualAverage" : year) ?? string.Empty);
                            row.AddAttribute(60, "IsEditable", isEditable);
                            row.AddAttribute(61, "ProjectDesignReviewPlan", ProjectDesignReviewPlan);
                            row.AddAttribute(62, "BaseComponent", "baselineDairyQuantification");
                            // Position comes from IndexOf on dairyGhgData, so it depends on how
                            // DairyGhg compares for equality. Index is 1-based, while DairyGhg
                            // takes the dairyGhg entry at the same 0-based position. For example,
                            // the third row gets Index 3 and dairyGhg[2]. This relies on both
                            // lists holding the same order.
                            row.AddAttribute(63, "Index", dairyGhgData.IndexOf(context) + 1);
                            row.AddAttribute(64, "DairyGhg", dairyGhg[dairyGhgData.IndexOf(context)]);
                            row.AddAttribute(65, "OnDrawerClose", EventCallback.Factory.Create(this, OnDrawerClose));
                            // The row raises a tuple; it is unpacked into the changed item and its
                            // validated flag.
                            row.AddAttribute(66, "OnActiveChange", EventCallback.Factory.Create<(DairyGhg, bool)>(this, async e => await OnActiveDairyGhgChange(e.Item1, e.Item2)));
                            row.CloseComponent();
                        }));
                        item.AddAttribute(67, "PagerContent", (RenderFragment)(pager =>
                        {
                            pager.OpenComponent<MudTablePager>(68);
                            pager.AddAttribute(69, "PageSizeOptions", new int[] { 5, 10, 20, 50 });
                            pager.AddAttribute(70, "RowsPerPageString", "GHG - Dairys per page");
                            pager.CloseComponent();
                        }));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                builder.CloseComponent();
            }

            // The drawer is always rendered, in Edit mode, and whether it shows is driven by
            // viewDairyEdit, so NavigateToFormAction can open it for a deep link.
            builder.OpenComponent<DairyGhgDrawer>(71);
            builder.AddAttribute(72, "OnDrawerClose", EventCallback.Factory.Create(this, OnDrawerClose));
            builder.AddAttribute(73, "YearOption", (baselineDairyQuantification.UseAverage ? "annualAverage" : year) ?? string.Empty);
            builder.AddAttribute(74, "OnDelete", EventCallback.Factory.Create<DairyGhg>(this, OnDeleteDairy));
            builder.AddAttribute(75, "IsShow", true);
            builder.AddAttribute(76, "GhgSelectedField", ghgSelectedField);
            builder.AddAttribute(77, "IsEditable", isEditable);
            builder.AddAttribute(78, "ProjectDesignReviewPlan", ProjectDesignReviewPlan);
            builder.AddAttribute(79, "FormAction", FormAction.Edit);
            builder.AddAttribute(80, "Open", viewDairyEdit);
            builder.AddAttribute(81, "OpenChanged", EventCallback.Factory.Create<bool>(this, value => viewDairyEdit = value));
            builder.AddComponentReferenceCapture(82, value => DairyViewEdit = (DairyGhgDrawer)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Runs each time the parent passes parameters. It reloads the quantification, snapshots
        /// it, reselects the working list and the table list, and recomputes edit rights and the
        /// selected fields.
        /// </summary>
        protected override void OnParametersSet()
        {
            baselineDairyQuantification = ProjectDesignReviewPlan.BaselineGhgQuantification.Dairy;
            quantification = JsonConvert.SerializeObject(baselineDairyQuantification);
            if (baselineDairyQuantification.UseAverage)
            {
                dairyGhg = baselineDairyQuantification.AverageGhg;
            }
            else
            {
                // The current year key goes through GetActiveYear to ActivePanelChanged, so the
                // same tab stays selected while dairyGhg is reassigned from the freshly received
                // quantification.
                ActivePanelChanged(GetActiveYear(year));
            }
            // Cleared unconditionally because ActivePanelChanged reloads the table only when the
            // tab index differs. Without this, a new plan whose year matched the previous one
            // would leave the table showing the old list.
            isDairyGhgDataInitialized = false;
            InitializeOrUpdateDairyGhgData();
            isEditable = ProjectDesignReviewPlan.Status != "approved" && PmRole != "reviewer";
            GetSelectedGHGField();
        }

        /// <summary>
        /// Builds ghgSelectedField as the distinct fields of all items in dairyGhg, in first-seen
        /// order, using GhgField equality through Contains. For example, items with fields [A, B]
        /// and [B, C] give [A, B, C]. An empty dairyGhg gives an empty list.
        /// </summary>
        private void GetSelectedGHGField()
        {
            ghgSelectedField = new List<GhgField>();
            var allFields = dairyGhg.Select(c=>c.Fields).ToList().SelectMany(d => d).ToList().ToList();
            foreach (var item in allFields)
            {
                if (!ghgSelectedField.Contains(item))
                {
                    ghgSelectedField.Add(item);
                }
            }
        }

        /// <summary>
        /// Only on the first render, because DairyViewEdit is set by the reference capture during
        /// rendering and Prepare must be called on that captured drawer.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                NavigateToFormAction();
            }
        }

        private void InitializeOrUpdateDairyGhgData()
        {
            // dairyGhgData is only reassigned while this flag is cleared. Panel changes to a
            // different year, drawer closes and parameter sets clear it, so the table follows the
            // selected list of the plan it was last given.
            if (!isDairyGhgDataInitialized)
            {
                // The average list takes _index -1, so a later tab change to any index from 0 to 2
                // counts as a different selection and reloads the table.
                if (baselineDairyQuantification.UseAverage)
                {
                    dairyGhgData = baselineDairyQuantification.AverageGhg;
                    _index = -1;
                }
                else
                {
                    // A year key outside the three cases leaves dairyGhgData and _index unchanged,
                    // but the flag below is still set.
                    switch (year)
                    {
                        case "Year 1":
                            _index = 0;
                            dairyGhgData = baselineDairyQuantification.Year1;
                            break;
                        case "Year 2":
                            _index = 1;
                            dairyGhgData = baselineDairyQuantification.Year2;
                            break;
                        case "Year 3":
                            _index = 2;
                            dairyGhgData = baselineDairyQuantification.Year3;
                            break;
                    }
                }
                isDairyGhgDataInitialized = true;
            }
        }

        /// <summary>
        /// Maps tab index 0, 1 or 2 to the year key and the matching year list; any other index
        /// leaves year and dairyGhg as they were.
        /// </summary>
        private void ActivePanelChanged(int index)
        {
            switch (index)
            {
                case 0:
                    this.year = "Year 1";
                    this.dairyGhg = baselineDairyQuantification.Year1;
                    break;
                case 1:
                    this.year = "Year 2";
                    this.dairyGhg= baselineDairyQuantification.Year2;
                    break;
                case 2:
                    this.year = "Year 3";
                    this.dairyGhg = baselineDairyQuantification.Year3;
                    break;    
            }
            GetSelectedGHGField();
            // The table reloads only when moving to a different tab. For example, with _index 0,
            // clicking tab 1 loads Year2, while clicking tab 0 again keeps the current
            // dairyGhgData.
            if (_index != index)
            {
                isDairyGhgDataInitialized = false;
                InitializeOrUpdateDairyGhgData();
            }
        }
        /// <summary>
        /// Forces the table to reread the list for the current selection, so the grid reflects the
        /// plan's lists after the drawer has been used.
        /// </summary>
        private void OnDrawerClose()
        {
            isDairyGhgDataInitialized = false;
            InitializeOrUpdateDairyGhgData();
        }

        /// <summary>
        /// Opens the drawer for deep links whose URI contains "/dairy/". With a GhgId it prepares
        /// the item that has that Id, titled by its 1-based position in dairyGhg. Without one it
        /// prepares the drawer to add a new dairy quantification.
        /// </summary>
        private void NavigateToFormAction()
        {
            if (NavigationManager.Uri.Contains("/dairy/"))
            {
                viewDairyEdit = true;
                // Rerenders so the drawer receives Open = true before Prepare is called on it.
                StateHasChanged();
                if (!string.IsNullOrEmpty(GhgId))
                {
                    var dairy = dairyGhg.Where(c => c.Id == GhgId).FirstOrDefault();
                    var idx = dairyGhg.FindIndex(c => c.Id == GhgId);
                    DairyViewEdit.Prepare(dairy, $"{Project.TitleComponents.Entity} V{ProjectDesignReviewPlan.MajorVersion}.{ProjectDesignReviewPlan.MinorVersion} / GHG / Baseline / Dairy / {(baselineDairyQuantification.UseAverage ? "Annual Average" : year)} / Dairy Quantification {idx+1}", "baselineDairyQuantification", GhgId, false);
                }
                else
                {
                    DairyViewEdit.Prepare(null, $"{Project.TitleComponents.Entity} V{ProjectDesignReviewPlan.MajorVersion}.{ProjectDesignReviewPlan.MinorVersion} / GHG / Baseline / Dairy / {(baselineDairyQuantification.UseAverage ? "Annual Average" : year)} / Add New Dairy Quantification", "baselineDairyQuantification", null, false);
                }

            }
        }

        /// <summary>
        /// A non-empty value turns averaging off, stores the year key and selects the matching tab
        /// and list; an empty value changes nothing.
        /// </summary>
        private void OnYearChange(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                baselineDairyQuantification.UseAverage = false;
                this.year = value;
                ActivePanelChanged(GetActiveYear(year));
            }

        }
        /// <summary>
        /// Called from a row; when the item is validated its status goes back to "pending" before
        /// saving. The item replaces the dairyGhg entry with the same Id. If no entry has that Id,
        /// nothing is replaced or saved.
        /// </summary>
        private async Task OnActiveDairyGhgChange(DairyGhg dairyghg, bool isValidated)
        {
            if (isValidated)
            {
                dairyghg.Status = "pending";
            }

            var index = this.dairyGhg.FindIndex(d => d.Id == dairyghg.Id);
            if (index != -1)
            {
                this.dairyGhg[index] = dairyghg;
                await OnSave();
                StateHasChanged();

            }
        }

        /// <summary>
        /// Removes the item with the same Id from the list for the current selection. First throws
        /// if no item has that Id. dairyGhg refers to that same list object, so the removal also
        /// shows in the working list that OnSave writes back.
        /// </summary>
        private async Task OnDeleteDairy(DairyGhg ghg)
        {
            
            if (baselineDairyQuantification.UseAverage)
            {
                baselineDairyQuantification.AverageGhg.Remove(baselineDairyQuantification.AverageGhg.First(x => x.Id == ghg.Id));
            }
            else
            {
                switch (year)
                {
                    case "Year 1":
                        baselineDairyQuantification.Year1.Remove(baselineDairyQuantification.Year1.First(x => x.Id == ghg.Id));
                        break;
                    case "Year 2":
                        baselineDairyQuantification.Year2.Remove(baselineDairyQuantification.Year2.First(x => x.Id == ghg.Id));
                        break;
                    case "Year 3":
                        baselineDairyQuantification.Year3.Remove(baselineDairyQuantification.Year3.First(x => x.Id == ghg.Id));
                        break;
                }
            }
            // The delete is saved before the field list is rebuilt, so the selected fields reflect
            // the list without the removed item.
            await OnSave();
            GetSelectedGHGField();
        }
        private async Task OnSave()
        {
            try
            {
                // The snapshot from OnParametersSet is the "before" state, so changes are measured
                // against what was last received as parameters, not against the previous save.
                var oldQuantification = JsonConvert.DeserializeObject<BaselineDairyQuantification>(quantification)!;

                var oldDairyGhg = new List<DairyGhg>();
                string pathSegment = string.Empty;
                // Puts the working list into the slot for the current selection and picks the old
                // list and the path segment for the change record. For example, year "Year 2"
                // writes Year2 and records under "baselineDairyQuantification.year2".
                if (baselineDairyQuantification.UseAverage)
                {
                    baselineDairyQuantification.AverageGhg = dairyGhg;
                    oldDairyGhg = oldQuantification!.AverageGhg;
                    pathSegment = "averageGhg";
                }
                else
                {
                    switch (year)
                    {
                        case "Year 1":
                            baselineDairyQuantification.Year1 = dairyGhg;
                            oldDairyGhg = oldQuantification!.Year1;
                            pathSegment = "year1";
                            break;
                        case "Year 2":
                            baselineDairyQuantification.Year2 = dairyGhg;
                            oldDairyGhg = oldQuantification!.Year2;
                            pathSegment = "year2";
                            break;
                        case "Year 3":
                            baselineDairyQuantification.Year3 = dairyGhg;
                            oldDairyGhg = oldQuantification!.Year3; 
                            pathSegment = "year3";
                            break;
                    }
                }


                // Changed properties are computed before sending, from the new working list
                // against the old list of the same slot.
                var properties = DairyGHGChangeHistory.GetChangedPropertyDairyGhg("baselineDairyQuantification."+ pathSegment, dairyGhg, oldDairyGhg);

                // The updated dairy quantification is put back on the plan before it is sent, so
                // the command carries the current state.
                ProjectDesignReviewPlan.BaselineGhgQuantification.Dairy = baselineDairyQuantification;
                // Update project in the database
                var response =
                    await Mediatr.Send(new EditPdrpRequestCommand
                    {
                        Id = ProjectDesignReviewPlan.Id,
                        PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                        Data =
                                new(
                                    nameof(BaselineDairyQuantification),
                                    ProjectDesignReviewPlan.BaselineGhgQuantification.Dairy
                                ),
                        Section = "baselineGhgQuantification/dairy"
                    });

                // An unsuccessful response is turned into an exception, so the catch below skips
                // the change record and the success toast.
                if (!response.Data.IsSuccess) throw new Exception($"The server was unable to process this request. Please, try later.");
                CreatePDRPChangeRecord(properties, "GHG", true);
                Toaster.Add("Your changes were submitted.", Severity.Success);
            }
            catch (Exception ex)
            {
                // Failures are only logged to the console and shown as an error toast; the edits
                // stay in memory.
                Console.WriteLine(ex);
                Toaster.Add("We were unable to process your submission. Please, try later.", Severity.Error);
            }

            // Edit rights are recomputed and a page refresh is requested whether the save
            // succeeded or not.
            isEditable = ProjectDesignReviewPlan.Status != "approved" && PmRole != "reviewer";
            RefreshPage.CallRequestRefresh();
        }

        /// <summary>
        /// Shows the loading overlay while the new baseline years are passed on together with the
        /// current UseAverage flag, then requests a page refresh.
        /// </summary>
        public async Task BaselineYearChange(int[] years)
        {
            IsLoading = true;
            await OnBaselineYearsChange(years, baselineDairyQuantification.UseAverage);
            RefreshPage.CallRequestRefresh();
            IsLoading = false;
        }
        #endregion
    }
}
