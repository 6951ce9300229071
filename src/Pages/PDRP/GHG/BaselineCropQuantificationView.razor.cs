/*
 * Shows and edits the baseline crop GHG quantification of a project design review plan, either as
 * one annual-average list or as three per-year lists chosen by tabs. OnParametersSet takes the
 * plan's crop data, keeps a JSON snapshot of it, and picks the working list (cropGhg) and the
 * table list (cropGhgData) for the current mode and year. Row edits, deletions and drawer actions
 * change cropGhg, and OnSave writes it back into the plan, diffs it against the snapshot for
 * change history and sends one edit command. The drawer can also open straight from the URL after
 * the first render, once its component reference exists.
 */
using Zaldetor.Model.CFT.Crops;
using Zaldetor.Model.CFT.Misc;
using Zaldetor.Model.Projects.PDRP;
using Zaldetor.Model.Projects.PDRP.GHG;
using BrideNex.Commons.Client.CFT.GHG;
using BrideNex.Commons.Client.CFT.GHG.Crop;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.ChangeHistory;
using BrideNex.Commons.Client.Helper;
using BrideNex.Commons.Client.Services;
using BrideNex.Commons.Client.Shared.Misc;
using BrideNex.Commons.Client.Shared.Projects;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Newtonsoft.Json;

namespace BrideNex.Program.Manager.Client.Pages.PDRP.GHG
{
    public class BaselineCropQuantificationView : BasePDRPChangeRecord
    {
        [Inject]
        ISnackbar Toaster { get; set; } = default!;
        [Inject] NavigationManager NavigationManager { get; set; } = default!;
        [Inject] IRefreshRequestService RefreshPage { get; set; } = default!;
        [Parameter] public string PmRole { get; set; } = string.Empty;
        [Parameter] public string GhgId { get; set; } = string.Empty;
        /// <summary>
        /// Replaced in OnParametersSet by the plan's own Crop object, so edits made through it
        /// change the plan directly.
        /// </summary>
        BaselineCropQuantification baselineCropQuantification = new BaselineCropQuantification();
        private bool isEditable;
        private bool viewCropEdit;
        private CropGhgDrawer CropViewEdit = new CropGhgDrawer();
        /// <summary>
        /// Used as the switch key in several methods, so it must read exactly "Year 1", "Year 2" or
        /// "Year 3"; any other text matches no case and leaves the lists as they were.
        /// </summary>
        private string year = "Year 1";
        /// <summary>
        /// The list being edited for the current mode and year; OnSave writes it back into the
        /// matching property of baselineCropQuantification.
        /// </summary>
        private List<CropGhg> cropGhg { get; set; } = new List<CropGhg>();
        private List<GhgField> ghgSelectedField = new List<GhgField>();
        /// <summary>
        /// JSON taken in OnParametersSet and read only by OnSave as the "before" state. Since it is
        /// retaken only there, each save compares against the data as of the last parameter set.
        /// </summary>
        private string quantification = string.Empty;
        bool isComputed = false;
        private MudTabs tabs = default!;
        /// <summary>
        /// Set to 0, 1 or 2 when cropGhgData is loaded for a year, and to -1 in average mode.
        /// </summary>
        private int _index = -1; //track if item is changed
        /// <summary>
        /// Guard for InitializeOrUpdateCropGhgData; each shown caller clears it first so the reload
        /// runs.
        /// </summary>
        private bool isCropGhgDataInitialized = false;
        /// <summary>
        /// The list bound to the table; the table is left out while this list is empty.
        /// </summary>
        private List<CropGhg> cropGhgData = new List<CropGhg>();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Rendered ahead of the grid, so it appears while BaselineYearChange is running.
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
                        textBuilder.AddMarkupContent(9, "<b>Quantifying Baseline GHG - Crops</b>");
                    }));
                    itemBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();

                gridBuilder.OpenComponent<MudItem>(11);
                gridBuilder.AddAttribute(12, "lg", 12);
                gridBuilder.AddAttribute(13, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    itemBuilder.OpenComponent<MudCheckBox<bool>>(14);
                    itemBuilder.AddAttribute(15, "id", "use_average_for_3_baseline_years_check");
                    itemBuilder.AddAttribute(16, "Class", "zaldetor-mud-checkbox");
                    // Only displays UseAverage; ticking it here cannot change the mode.
                    itemBuilder.AddAttribute(17, "ReadOnly", true);
                    itemBuilder.AddAttribute(18, "Value", baselineCropQuantification.UseAverage);
                    itemBuilder.AddAttribute(19, "Color", Color.Primary);
                    itemBuilder.AddAttribute(20, "ChildContent", (RenderFragment)(checkBuilder =>
                    {
                        checkBuilder.AddMarkupContent(21, "\r\n            Use average for 3 baseline years\r\n        ");
                    }));
                    itemBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();

                gridBuilder.OpenComponent<MudItem>(23);
                gridBuilder.AddAttribute(24, "lg", 12);
                gridBuilder.AddAttribute(25, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    itemBuilder.OpenComponent<BaselineGhgYearSelect>(26);
                    itemBuilder.AddAttribute(27, "OnBaselineYearsChange", EventCallback.Factory.Create<int[]>(this, BaselineYearChange));
                    itemBuilder.AddAttribute(28, "BaselineYears", ProjectDesignReviewPlan.BaselineGhgQuantification.BaselineYears);
                    itemBuilder.AddAttribute(29, "IsEditable", isEditable);
                    itemBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();

                // Year tabs appear only in per-year mode; in average mode the table shows
                // AverageGhg instead.
                if (!baselineCropQuantification.UseAverage)
                {
                    bool isShowYear = false;
                    // With no baseline years the tabs fall back to "Year 1" to "Year 3". Once any
                    // year is set, the three labels come from positions 0, 1 and 2 of the array.
                    if (ProjectDesignReviewPlan.BaselineGhgQuantification.BaselineYears != null && ProjectDesignReviewPlan.BaselineGhgQuantification.BaselineYears.Length > 0)
                    {
                        isShowYear = true;
                    }
                    gridBuilder.OpenComponent<MudTabs>(30);
                    gridBuilder.AddAttribute(31, "Class", "pa-4");
                    // Choosing a tab switches year, cropGhg and cropGhgData through
                    // ActivePanelChanged.
                    gridBuilder.AddAttribute(32, "ActivePanelIndexChanged", EventCallback.Factory.Create<int>(this, ActivePanelChanged));
                    gridBuilder.AddAttribute(33, "Elevation", 0);
                    gridBuilder.AddAttribute(34, "Rounded", true);
                    gridBuilder.AddAttribute(35, "ChildContent", (RenderFragment)(tabsBuilder =>
                    {
                        tabsBuilder.OpenComponent<MudTabPanel>(36);
                        tabsBuilder.AddAttribute(37, "Text", !isShowYear ? "Year 1" : ProjectDesignReviewPlan.BaselineGhgQuantification.BaselineYears[0].ToString());
                        tabsBuilder.CloseComponent();
                        tabsBuilder.OpenComponent<MudTabPanel>(39);
                        tabsBuilder.AddAttribute(40, "Text", !isShowYear ? "Year 2" : ProjectDesignReviewPlan.BaselineGhgQuantification.BaselineYears[1].ToString());
                        tabsBuilder.CloseComponent();
                        tabsBuilder.OpenComponent<MudTabPanel>(42);
                        tabsBuilder.AddAttribute(43, "Text", !isShowYear ? "Year 3" : ProjectDesignReviewPlan.BaselineGhgQuantification.BaselineYears[2].ToString());
                        tabsBuilder.CloseComponent();
                    }));
                    gridBuilder.AddComponentReferenceCapture(44, value => tabs = (MudTabs)value);
                    gridBuilder.CloseComponent();
                }
            }));
            builder.CloseComponent();

            if (cropGhgData.Count > 0)
            {
                builder.OpenComponent<MudGrid>(45);
                builder.AddAttribute(46, "ChildContent", (RenderFragment)(gridBuilder =>
                {
                    gridBuilder.OpenComponent<MudItem>(47);
                    gridBuilder.AddAttribute(48, "lg", 12);
                    gridBuilder.AddAttribute(49, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        itemBuilder.OpenComponent<MudTable<CropGhg>>(50);
                        itemBuilder.AddAttribute(51, "Class", "mt-5 ghg-table");
                        itemBuilder.AddAttribute(52, "Items", cropGhgData);
                        itemBuilder.AddAttribute(53, "Hover", true);
                        itemBuilder.AddAttribute(54, "Elevation", 0);
                        itemBuilder.AddAttribute(55, "RowTemplate", (RenderFragment<CropGhg>)(context => rowBuilder =>
                        {
                            rowBuilder.OpenComponent<CropQuantification>(56);
                            // Breadcrumb for the row; for version 2.1 on the second tab it ends
                            // "V2.1 / GHG / Baseline / Crop / Year 2".
                            rowBuilder.AddAttribute(57, "BackTitle", $"{Project.TitleComponents.Entity} V{ProjectDesignReviewPlan.MajorVersion}.{ProjectDesignReviewPlan.MinorVersion} / GHG / Baseline / Crop / {(baselineCropQuantification.UseAverage ? "Annual Average" : year)}");
                            rowBuilder.AddAttribute(58, "OnDelete", EventCallback.Factory.Create<CropGhg>(this, OnDeleteCrop));
                            rowBuilder.AddAttribute(59, "GhgSelectedField", ghgSelectedField);
                            // Children get "annualAverage" in average mode and the tab label
                            // otherwise.
                            rowBuilder.AddAttribute(60, "YearOption", baselineCropQuantification.UseAverage ? "annualAverage" : year);
                            rowBuilder.AddAttribute(61, "IsEditable", isEditable);
                            rowBuilder.AddAttribute(62, "ProjectDesignReviewPlan", ProjectDesignReviewPlan);
                            rowBuilder.AddAttribute(63, "BaseComponent", "baselineCropQuantification");
                            // One-based position of the row in cropGhgData, so the first row shows
                            // 1.
                            rowBuilder.AddAttribute(64, "Index", cropGhgData.IndexOf(context) + 1);
                            // Looks the row up in cropGhg at the row's position in cropGhgData, so
                            // both lists must share order and cropGhg must be at least as long.
                            // They do when both point at the same year list.
                            rowBuilder.AddAttribute(65, "CropGhg", cropGhg[cropGhgData.IndexOf(context)]);
                            rowBuilder.AddAttribute(66, "OnDrawerClose", EventCallback.Factory.Create(this, OnDrawerClose));
                            // Only the CropGhg part of the tuple is used; the flag is dropped.
                            rowBuilder.AddAttribute(67, "OnActiveChange", EventCallback.Factory.Create<(CropGhg, bool)>(this, async e => await OnActiveCropGhgChange(e.Item1)));
                            rowBuilder.CloseComponent();
                        }));
                        itemBuilder.AddAttribute(68, "PagerContent", (RenderFragment)(pagerBuilder =>
                        {
                            pagerBuilder.OpenComponent<MudTablePager>(69);
                            pagerBuilder.AddAttribute(70, "PageSizeOptions", new int[] { 5, 10, 20, 50 });
                            pagerBuilder.AddAttribute(71, "RowsPerPageString", "GHG - Crops per page");
                            pagerBuilder.CloseComponent();
                        }));
                        itemBuilder.CloseComponent();
                    }));
                    gridBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }

            // A single drawer serves both editing and adding; NavigateToFormAction prepares it
            // through the reference captured below.
            builder.OpenComponent<CropGhgDrawer>(72);
            builder.AddAttribute(73, "OnDrawerClose", EventCallback.Factory.Create(this, OnDrawerClose));
            builder.AddAttribute(74, "YearOption", baselineCropQuantification.UseAverage ? "annualAverage" : year);
            builder.AddAttribute(75, "OnDelete", EventCallback.Factory.Create<CropGhg>(this, OnDeleteCrop));
            builder.AddAttribute(76, "IsShow", true);
            builder.AddAttribute(77, "GhgSelectedField", ghgSelectedField);
            builder.AddAttribute(78, "IsEditable", isEditable);
            builder.AddAttribute(79, "ProjectDesignReviewPlan", ProjectDesignReviewPlan);
            builder.AddAttribute(80, "FormAction", FormAction.Edit);
            // Two-way binding: closing the drawer writes false back into viewCropEdit through
            // OpenChanged.
            builder.AddAttribute(81, "Open", viewCropEdit);
            builder.AddAttribute(82, "OpenChanged", EventCallback.Factory.Create<bool>(this, value => viewCropEdit = value));
            builder.AddComponentReferenceCapture(83, value => CropViewEdit = (CropGhgDrawer)value);
            builder.CloseComponent();
        }

        private void ActivePanelChanged(int index)
        {
            // Maps a tab index to its label and year list; any other index leaves year and cropGhg
            // unchanged.
            switch (index)
            {
                case 0:
                    year = "Year 1";
                    cropGhg = baselineCropQuantification.Year1;
                    break;
                case 1:
                    year = "Year 2";
                    cropGhg = baselineCropQuantification.Year2;
                    break;
                case 2:
                    year = "Year 3";
                    cropGhg = baselineCropQuantification.Year3;
                    break;
            }
            // Field options follow cropGhg, so they are rebuilt whenever the year may have
            // changed.
            GetSelectedGHGField();
            // Reloads the table only when the index differs from the one it was loaded for. Going
            // from tab 0 to tab 1 gives 0 != 1, so cropGhgData becomes Year2 and _index becomes 1;
            // picking tab 1 again skips the reload.
            if (_index != index)
            {
                isCropGhgDataInitialized = false;
                InitializeOrUpdateCropGhgData();
            }
        }


        private void InitializeOrUpdateCropGhgData()
        {
            if (!isCropGhgDataInitialized)
            {
                // Average mode always uses AverageGhg, whatever year holds.
                if (baselineCropQuantification.UseAverage)
                {
                    cropGhgData = baselineCropQuantification.AverageGhg;
                    _index = -1;
                }
                else
                {
                    switch (year)
                    {
                        case "Year 1":
                            _index = 0;
                            cropGhgData = baselineCropQuantification.Year1;
                            break;

                        case "Year 2":
                            _index = 1;
                            cropGhgData = baselineCropQuantification.Year2;
                            break;

                        case "Year 3":
                            _index = 2;
                            cropGhgData = baselineCropQuantification.Year3;
                            break;
                    }
                }

                // Set even when year matches no case, in which case cropGhgData keeps its previous
                // list.
                isCropGhgDataInitialized = true;
            }
        }

        private void OnDrawerClose()
        {
            // Points the table back at the current list for the mode and year after the drawer has
            // made changes.
            isCropGhgDataInitialized = false; // Force re-initialization
            InitializeOrUpdateCropGhgData();
        }

        private bool IsLoading { get; set; }

        protected override void OnParametersSet()
        {
            // Snapshot and working lists are rebuilt from the plan each time parameters change,
            // dropping any earlier local choice of list.
            baselineCropQuantification = ProjectDesignReviewPlan.BaselineGhgQuantification.Crop;
            quantification = JsonConvert.SerializeObject(baselineCropQuantification);
            if (baselineCropQuantification.UseAverage)
            {
                cropGhg = baselineCropQuantification.AverageGhg;
            }
            else
            {
                // In per-year mode the working list comes from ActivePanelChanged, which also
                // reloads the table if the year index changed.
                ActivePanelChanged(GetActiveYear(year));
            }
            isCropGhgDataInitialized = false;
            InitializeOrUpdateCropGhgData();
            // Editing is allowed unless the plan is approved or the user is a reviewer; an
            // approved plan is read-only for every role.
            isEditable = ProjectDesignReviewPlan.Status != "approved" && PmRole != "reviewer";
            GetSelectedGHGField();
        }

        private void GetSelectedGHGField()
        {
            // A new list each time, so child components receive a fresh reference rather than an
            // edited one.
            ghgSelectedField = new List<GhgField>();
            // Flattens the Fields of every entry in cropGhg and keeps each field once, as judged
            // by Contains, in order of first appearance. Entries with fields [A, B] and [B, C]
            // give [A, B, C].
            var allFields = cropGhg.Select(c => c.Fields).ToList().SelectMany(d => d).ToList();
            foreach (var field in allFields)
            {
                if (!ghgSelectedField.Contains(field))
                {
                    ghgSelectedField.Add(field);
                }
            }
        }

        protected override void OnAfterRender(bool firstRender)
        {
            // Runs only after the first render because the drawer reference is captured during
            // rendering and is not set before then.
            if (firstRender)
            {
                NavigateToFormAction();
            }
        }

        private void NavigateToFormAction()
        {
            // A URL containing "/crop/" opens the drawer at once, editing the entry named by GhgId
            // or adding a new one when GhgId is empty.
            if (NavigationManager.Uri.Contains("/crop/"))
            {
                viewCropEdit = true;
                // Re-renders so the Open binding passes true to the drawer.
                StateHasChanged();
                if (!string.IsNullOrEmpty(GhgId))
                {
                    var crop = cropGhg.Where(c => c.Id == GhgId).FirstOrDefault();
                    // Position in cropGhg, shown one-based in the title, so the third entry is
                    // titled "Crop Quantification 3".
                    var index = cropGhg.FindIndex(c => c.Id == GhgId);
                    CropViewEdit.Prepare(crop, $"{Project.TitleComponents.Entity} V{ProjectDesignReviewPlan.MajorVersion}.{ProjectDesignReviewPlan.MinorVersion} / GHG / Baseline / Crop / {(baselineCropQuantification.UseAverage ? "Annual Average" : year)} / Crop Quantification {index + 1}", "baselineCropQuantification", GhgId);
                }
                else
                {
                    CropViewEdit.Prepare(null!, $"{Project.TitleComponents.Entity} V{ProjectDesignReviewPlan.MajorVersion}.{ProjectDesignReviewPlan.MinorVersion} / GHG / Baseline / Crop / {(baselineCropQuantification.UseAverage ? "Annual Average" : year)} / Add New Crop Quantification", "baselineCropQuantification", null!);
                }
            }
        }

        private void OnYearChange(string value)
        {
            // An empty value is ignored. Otherwise per-year mode is turned on and the given label
            // becomes the active year.
            if (!string.IsNullOrEmpty(value))
            {
                baselineCropQuantification.UseAverage = false;
                year = value;
                ActivePanelChanged(GetActiveYear(year));
            }
        }

        /// <summary>
        /// Removes the entry with the same Id from the list for the current mode and year, then
        /// saves immediately. First throws if no entry has that Id. The returned task carries
        /// anything thrown to the caller, which waits for the save.
        /// </summary>
        private async Task OnDeleteCrop(CropGhg ghg)
        {
            if (baselineCropQuantification.UseAverage)
            {
                baselineCropQuantification.AverageGhg.Remove(baselineCropQuantification.AverageGhg.First(x => x.Id == ghg.Id));
            }
            else
            {
                switch (year)
                {
                    case "Year 1":
                        baselineCropQuantification.Year1.Remove(baselineCropQuantification.Year1.First(x => x.Id == ghg.Id));
                        break;

                    case "Year 2":
                        baselineCropQuantification.Year2.Remove(baselineCropQuantification.Year2.First(x => x.Id == ghg.Id));
                        break;

                    case "Year 3":
                        baselineCropQuantification.Year3.Remove(baselineCropQuantification.Year3.First(x => x.Id == ghg.Id));
                        break;
                }
            }
            // Saves straight after removal; the removed entry is no longer in the list OnSave
            // diffs against the snapshot.
            await OnSave();
            // Rebuilt after the save because the removed entry's fields may no longer appear in
            // any remaining entry.
            GetSelectedGHGField();
        }

        private async Task OnActiveCropGhgChange(CropGhg cropghg)
        {
            // Raised and re-rendered before the save and lowered after it, whatever the outcome.
            isComputed = true;
            StateHasChanged();
            // Matches by Id and replaces the entry in place. When no entry has that Id, nothing is
            // replaced and nothing is saved.
            var index = cropGhg.FindIndex(d => d.Id == cropghg.Id);
            if (index != -1)
            {
                cropGhg[index] = cropghg;
                await OnSave();
                StateHasChanged();
            }
            isComputed = false;
            StateHasChanged();
        }

        private async Task OnSave()
        {
            try
            {
                // The snapshot gives the pre-edit lists that the change history compares with.
                var oldData = JsonConvert.DeserializeObject<BaselineCropQuantification>(quantification);
                List<CropGhg> oldCropGhg = new List<CropGhg>();
                string field = string.Empty;
                // Picks the list matching the mode and year, writes cropGhg into it and names the
                // field for the history path. For the second year the path becomes
                // "baselineCropQuantification.year2".
                if (baselineCropQuantification.UseAverage)
                {
                    baselineCropQuantification.AverageGhg = cropGhg;
                    oldCropGhg = oldData.AverageGhg;
                    field = "averageGhg";
                }
                else
                {
                    switch (year)
                    {
                        case "Year 1":
                            baselineCropQuantification.Year1 = cropGhg;
                            oldCropGhg = oldData.Year1;
                            field = "year1";
                            break;

                        case "Year 2":
                            baselineCropQuantification.Year2 = cropGhg;
                            oldCropGhg = oldData.Year2;
                            field = "year2";
                            break;

                        case "Year 3":
                            baselineCropQuantification.Year3 = cropGhg;
                            oldCropGhg = oldData.Year3;
                            field = "year3";
                            break;
                    }
                }
                // Differences are computed before sending, from cropGhg against the snapshot's
                // list for the same field.
                List<PDRPChangedProperty> properties = CropGHGChangeHistory.GetChangedPropertyCropGhg("baselineCropQuantification." + field, cropGhg, oldCropGhg);
                // The whole crop quantification is sent under one section, not only the list that
                // changed.
                ProjectDesignReviewPlan.BaselineGhgQuantification.Crop = baselineCropQuantification;
                var response = await Mediatr.Send(new EditPdrpRequestCommand
                {
                    Id = ProjectDesignReviewPlan.Id,
                    PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                    Data = new KeyValuePair<string, object>
                        ("BaselineCropQuantification", ProjectDesignReviewPlan.BaselineGhgQuantification.Crop),
                    Section = "baselineGhgQuantification/crop"
                });
                // A failed response is turned into an exception so it takes the same error path as
                // a thrown one.
                if (!response.Data.IsSuccess)
                {
                    throw new Exception("The server was unable to process this request. Please, try later.");
                }

                // Reached only after a successful response, so no change record is written for a
                // failed save.
                CreatePDRPChangeRecord(properties, "GHG", true);
                Toaster.Add("Your changes were submitted.", Severity.Success);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                Toaster.Add("We were unable to process your submission. Please, try later.", Severity.Error);
            }
            // Runs after both success and failure, followed by a page refresh request.
            isEditable = ProjectDesignReviewPlan.Status != "approved" && PmRole != "reviewer";
            RefreshPage.CallRequestRefresh();
        }

        public async Task BaselineYearChange(int[] years)
        {
            // Shows the loading overlay; it becomes visible once the awaited call below yields and
            // the component re-renders.
            IsLoading = true;
            // Passes the new years together with the current average flag to the base handler.
            await OnBaselineYearsChange(years, baselineCropQuantification.UseAverage);
            RefreshPage.CallRequestRefresh();
            // Set without an explicit StateHasChanged; because this runs through an EventCallback,
            // Blazor re-renders the component once the handler finishes, which hides the overlay.
            IsLoading = false;
        }
    }
}
