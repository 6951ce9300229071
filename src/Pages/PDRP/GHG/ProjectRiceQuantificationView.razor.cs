/*
 * Shows the rice GHG quantification entries for the project years of a design review plan in a
 * paged table, with one drawer for viewing, editing or adding an entry. OnParametersSet takes the
 * plan's rice quantification, keeps a JSON snapshot of it, works out whether editing is allowed
 * and gathers the fields the entries use. Row and drawer callbacks change the shared
 * projectRiceQuantification.Ghg list and then call OnSave. OnSave diffs the list against the
 * snapshot, sends an edit command, records the change history and asks the page to refresh. After
 * the first render, a URL containing "/rice/" opens the drawer on the entry named by GhgId, or on
 * a blank entry when GhgId is empty.
 */
using Zaldetor.Model.CFT.Misc;
using Zaldetor.Model.CFT.Rices;
using Zaldetor.Model.Projects.PDRP;
using Zaldetor.Model.Projects.PDRP.GHG;
using BrideNex.Commons.Client.CFT.GHG;
using BrideNex.Commons.Client.CFT.GHG.Rice;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects;
using BrideNex.Commons.Client.Forms.Projects.ChangeHistory;
using BrideNex.Commons.Client.Helper;
using BrideNex.Commons.Client.Services;
using BrideNex.Commons.Client.Shared.Projects;
using BrideNex.Shared.Responses.Base;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Newtonsoft.Json;

namespace BrideNex.Program.Manager.Client.Pages.PDRP.GHG
{
    public class ProjectRiceQuantificationView : BasePDRPChangeRecord
    {
        #region variable-parameter

        [Inject]
        private ISnackbar Toaster { get; set; } = null!;

        [Inject]
        private NavigationManager NavigationManager { get; set; } = null!;

        [Inject]
        private IRefreshRequestService RefreshPage { get; set; } = null!;

        [Parameter]
        public string PmRole { get; set; } = string.Empty;

        [Parameter]
        public string GhgId { get; set; } = string.Empty;

        /// <summary>
        /// Working model for the page. OnParametersSet points it at the plan's Rice object, every
        /// edit and delete goes through its Ghg list, and OnSave assigns it back to the plan before
        /// sending.
        /// </summary>
        private ProjectRiceQuantification projectRiceQuantification = new ProjectRiceQuantification();
        /// <summary>
        /// Holds a placeholder until the component reference capture on the rendered drawer
        /// replaces it. NavigateToFormAction runs after the first render, so by then Prepare is
        /// called on the drawer that is actually shown.
        /// </summary>
        private RiceGhgDrawer RiceViewEdit = new RiceGhgDrawer();

        /// <summary>
        /// Fields used by at least one entry, without duplicates. The same list is passed to every
        /// table row and to the drawer.
        /// </summary>
        private List<GhgField> ghgSelectedField = new List<GhgField>();

        /// <summary>
        /// JSON snapshot used as the "before" state in OnSave. It is only refreshed in
        /// OnParametersSet, so each save diffs against the state at the last parameter set, not at
        /// the previous save.
        /// </summary>
        private string quantification = string.Empty;
        /// <summary>
        /// False when the plan status is "approved" or the role is "reviewer". Both the year select
        /// and the rows read it.
        /// </summary>
        private bool isEditable;

        // for view/edit form
        private bool viewRiceEdit = false;
        /// <summary>
        /// List bound to the table. The table and the pager only appear while it has at least one
        /// entry.
        /// </summary>
        private List<RiceGhg> riceGhgData = new List<RiceGhg>();
        /// <summary>
        /// Guard for InitializeOrUpdateRiceGhgData. Each caller clears it first, so the table list
        /// is reassigned on every call.
        /// </summary>
        private bool isRiceGhgDataInitialized = false;

        protected override void OnParametersSet()
        {
            projectRiceQuantification = ProjectDesignReviewPlan.ProjectGhgQuantification.Rice;
            // Serialized before any edit, so later changes can be compared against this state.
            quantification = JsonConvert.SerializeObject(projectRiceQuantification);
            isEditable = ProjectDesignReviewPlan.Status != "approved" && PmRole != "reviewer";
            GetSelectedGHGField();
            // Cleared so that the next line picks up the Ghg list of the newly set parameters.
            isRiceGhgDataInitialized = false;
            InitializeOrUpdateRiceGhgData();
        }

        private void InitializeOrUpdateRiceGhgData()
        {
            if (!isRiceGhgDataInitialized)
            {
                riceGhgData = projectRiceQuantification.Ghg;
                isRiceGhgDataInitialized = true;
            }
        }

        /// <summary>
        /// Re-points the table at the current Ghg list after the drawer closes, so entries the
        /// drawer added or replaced show up.
        /// </summary>
        private void OnDrawerClose()
        {
            isRiceGhgDataInitialized = false;
            InitializeOrUpdateRiceGhgData();
        }

        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                // Waits for the first render, because the drawer reference that
                // NavigateToFormAction uses is only captured during rendering.
                NavigateToFormAction();
            }
        }

        #endregion

        #region layout

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudGrid>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(gridBuilder =>
            {
                gridBuilder.OpenComponent<MudItem>(2);
                gridBuilder.AddAttribute(3, "lg", 12);
                gridBuilder.AddAttribute(4, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    itemBuilder.OpenComponent<MudText>(5);
                    itemBuilder.AddAttribute(6, "Typo", Typo.h5);
                    itemBuilder.AddAttribute(7, "ChildContent", (RenderFragment)(textBuilder =>
                    {
                        textBuilder.AddMarkupContent(8, "<b>Quantifying Project GHG - Rices</b>");
                    }));
                    itemBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();

                gridBuilder.OpenComponent<MudItem>(10);
                gridBuilder.AddAttribute(11, "lg", 12);
                gridBuilder.AddAttribute(12, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    itemBuilder.OpenComponent<ProjectGhgYearSelect>(13);
                    itemBuilder.AddAttribute(14, "OnProjectYearChange", EventCallback.Factory.Create<int>(this, ProjectYearChange));
                    itemBuilder.AddAttribute(15, "ProjectYear", ProjectDesignReviewPlan.ProjectGhgQuantification.ProjectYear);
                    itemBuilder.AddAttribute(16, "IsEditable", isEditable);
                    itemBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            // The drawer below is rendered even when there are no entries, so a new entry can
            // still be added from an empty list.
            if (riceGhgData.Count > 0)
            {
                builder.OpenComponent<MudGrid>(17);
                builder.AddAttribute(18, "ChildContent", (RenderFragment)(gridBuilder =>
                {
                    gridBuilder.OpenComponent<MudItem>(19);
                    gridBuilder.AddAttribute(20, "lg", 12);
                    gridBuilder.AddAttribute(21, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        itemBuilder.OpenComponent<MudTable<RiceGhg>>(22);
                        itemBuilder.AddAttribute(23, "Class", "mt-5 ghg-table");
                        itemBuilder.AddAttribute(24, "Items", riceGhgData);
                        itemBuilder.AddAttribute(25, "Hover", true);
                        itemBuilder.AddAttribute(26, "Elevation", 0);
                        itemBuilder.AddAttribute(27, "RowTemplate", (RenderFragment<RiceGhg>)(context => rowBuilder =>
                        {
                            rowBuilder.OpenComponent<RiceQuantification>(28);
                            rowBuilder.AddAttribute(29, "BackTitle", $"{Project.TitleComponents.Entity} V{ProjectDesignReviewPlan.MajorVersion}.{ProjectDesignReviewPlan.MinorVersion} / GHG / Project / Rice");
                            rowBuilder.AddAttribute(30, "OnDelete", EventCallback.Factory.Create<RiceGhg>(this, OnDeleteRice));
                            rowBuilder.AddAttribute(31, "GhgSelectedField", ghgSelectedField);
                            rowBuilder.AddAttribute(32, "YearOption", "project");
                            rowBuilder.AddAttribute(33, "IsEditable", isEditable);
                            rowBuilder.AddAttribute(34, "ProjectDesignReviewPlan", ProjectDesignReviewPlan);
                            rowBuilder.AddAttribute(35, "BaseComponent", "projectRiceQuantification");
                            // The row's position in riceGhgData gives both the 1-based label and
                            // the entry taken from projectRiceQuantification.Ghg, so the two lists
                            // are expected to line up. For example, the third row gets Index 3 and
                            // Ghg[2].
                            rowBuilder.AddAttribute(36, "Index", riceGhgData.IndexOf(context) + 1);
                            rowBuilder.AddAttribute(37, "RiceGhg", projectRiceQuantification.Ghg[riceGhgData.IndexOf(context)]);
                            rowBuilder.AddAttribute(38, "OnDrawerClose", EventCallback.Factory.Create(this, OnDrawerClose));
                            // The row reports a tuple of the entry and its validation result, and
                            // both parts are forwarded to OnActiveRiceGhgChange.
                            rowBuilder.AddAttribute(39, "OnActiveChange", EventCallback.Factory.Create<(RiceGhg, bool)>(this, async e =>
                            {
                                await OnActiveRiceGhgChange(e.Item1, e.Item2);
                            }));
                            rowBuilder.CloseComponent();
                        }));
                        itemBuilder.AddAttribute(40, "PagerContent", (RenderFragment)(pagerBuilder =>
                        {
                            pagerBuilder.OpenComponent<MudTablePager>(41);
                            pagerBuilder.AddAttribute(42, "PageSizeOptions", new int[] { 5, 10, 20, 50 });
                            pagerBuilder.AddAttribute(43, "RowsPerPageString", "GHG - Rices per page");
                            pagerBuilder.CloseComponent();
                        }));
                        itemBuilder.CloseComponent();
                    }));
                    gridBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }

            builder.OpenComponent<RiceGhgDrawer>(44);
            builder.AddAttribute(45, "OnDrawerClose", EventCallback.Factory.Create(this, OnDrawerClose));
            builder.AddAttribute(46, "YearOption", "project");
            builder.AddAttribute(47, "OnDelete", EventCallback.Factory.Create<RiceGhg>(this, OnDeleteRice));
            // Open is bound to viewRiceEdit, and OpenChanged writes the drawer's own open or
            // closed state back to it, so the flag and the drawer stay in sync.
            builder.AddAttribute(48, "IsShow", true);
            builder.AddAttribute(49, "GhgSelectedField", ghgSelectedField);
            builder.AddAttribute(50, "IsEditable", isEditable);
            builder.AddAttribute(51, "ProjectDesignReviewPlan", ProjectDesignReviewPlan);
            builder.AddAttribute(52, "FormAction", FormAction.Edit);
            builder.AddAttribute(53, "Open", viewRiceEdit);
            builder.AddAttribute(54, "OpenChanged", EventCallback.Factory.Create<bool>(this, value =>
            {
                viewRiceEdit = value;
            }));
            // Replaces the placeholder drawer with the rendered instance, which
            // NavigateToFormAction then prepares.
            builder.AddComponentReferenceCapture(55, value =>
            {
                RiceViewEdit = (RiceGhgDrawer)value;
            });
            builder.CloseComponent();
        }

        #endregion

        #region method
        /// <summary>
        /// Method to get selected GHG Field in order to display the field that used by the methodology
        /// </summary>
        private void GetSelectedGHGField()
        {
            // Rebuilt from scratch on each call. It flattens the Fields of every entry and keeps
            // the first occurrence of each, in order. For example, entries with fields [A, B] and
            // [B, C] give [A, B, C].
            ghgSelectedField = new List<GhgField>();
            foreach (var field in projectRiceQuantification.Ghg.Select(c => c.Fields).ToList().SelectMany(d => d).ToList())
            {
                if (!ghgSelectedField.Contains(field))
                {
                    ghgSelectedField.Add(field);
                }
            }
        }


        private void NavigateToFormAction()
        {
            // Any other URL leaves the drawer closed. For a matching URL, StateHasChanged
            // re-renders with the drawer open before it is prepared.
            if (NavigationManager.Uri.Contains("/rice/"))
            {
                viewRiceEdit = true;
                StateHasChanged();
                if (!string.IsNullOrEmpty(GhgId))
                {
                    // With no matching Id, ghg is null and index is -1, so the label reads "Rice
                    // Quantification 0". A GhgId matching the third entry gives index 2 and the
                    // label "Rice Quantification 3".
                    var ghg = projectRiceQuantification.Ghg.Where(c => c.Id == GhgId).FirstOrDefault();
                    var index = projectRiceQuantification.Ghg.FindIndex(c => c.Id == GhgId);
                    RiceViewEdit.Prepare(ghg,
                        $"{Project.TitleComponents.Entity} V{ProjectDesignReviewPlan.MajorVersion}.{ProjectDesignReviewPlan.MinorVersion} / GHG / Project / Rice / Rice Quantification {(index + 1)}",
                        "projectRiceQuantification",
                        GhgId);
                }
                else
                {
                    // A null entry and no Id prepare the drawer for adding a new rice
                    // quantification.
                    RiceViewEdit.Prepare
                        (null,
                        $"{Project.TitleComponents.Entity} V{ProjectDesignReviewPlan.MajorVersion}.{ProjectDesignReviewPlan.MinorVersion} / GHG / Project / Rice / Add New Rice Quantification",
                        "projectRiceQuantification");
                }
            }
        }

        /// <summary>
        /// Method to save the selection from user, storing into ProjectGHGQuantification
        /// </summary>
        private async Task OnActiveRiceGhgChange(RiceGhg riceghg, bool isValidated)
        {
            if (isValidated)
            {
                // Validated entries are marked "pending" before they are stored and saved. Entries
                // that are not validated keep their current status.
                riceghg.Status = "pending";
            }

            // Matches the stored entry by Id; if none matches nothing is saved.
            var index = projectRiceQuantification.Ghg.FindIndex(d => d.Id == riceghg.Id);
            if (index != -1)
            {
                // Replaces the stored entry with the object the row reported, then saves the whole
                // list.
                projectRiceQuantification.Ghg[index] = riceghg;
                await OnSave();
                StateHasChanged();
            }
        }

        /// <summary>
        /// Method to delete rice GHG
        /// </summary>
        private async Task OnDeleteRice(RiceGhg ghg)
        {
            // First throws when no entry has this Id. The caller gets that exception through the
            // returned task.
            projectRiceQuantification.Ghg.Remove(projectRiceQuantification.Ghg.First(x => x.Id == ghg.Id));
            // The list is saved before the field set is rebuilt, so fields used only by the
            // removed entry drop out of the rows and the drawer afterwards.
            await OnSave();
            GetSelectedGHGField();
        }

        /// <summary>
        /// Method to save the changes done, no matter from the item selection/changes on editable field
        /// </summary>
        private async Task OnSave()
        {
            try
            {
                // Rebuilds the "before" state from the snapshot, so the diff compares it with the
                // edited list.
                var prevProjectRiceQuantification = JsonConvert.DeserializeObject<ProjectRiceQuantification>(quantification);

                // The diff is taken before the plan is overwritten on the next line.
                List<PDRPChangedProperty> properties = RiceGHGChangeHistory.GetChangedPropertyRiceGhg("projectRiceQuantification", projectRiceQuantification.Ghg, prevProjectRiceQuantification.Ghg);

                ProjectDesignReviewPlan.ProjectGhgQuantification.Rice = projectRiceQuantification;
                // The whole rice quantification is sent as the section data, not just the changed
                // entry.
                var response = await Mediatr.Send(new EditPdrpRequestCommand()
                {
                    Id = ProjectDesignReviewPlan.Id,
                    PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                    Data = new("ProjectRiceQuantification", ProjectDesignReviewPlan.ProjectGhgQuantification.Rice),
                    Section = "projectGhgQuantification/rice"
                });

                // A response that is not successful is turned into an exception, so it takes the
                // same catch path as other failures and no change record is created.
                if (!response.Data.IsSuccess)
                {
                    throw new Exception("The server was unable to process this request. Please, try later.");
                }

                // Reached only after a successful response, so the history holds only changes the
                // server accepted.
                CreatePDRPChangeRecord(properties, "GHG", true);
                Toaster.Add("Your changes were submitted.", Severity.Success);
            }
            catch (Exception ex)
            {
                // Any failure in the try block, including deserializing the snapshot or computing
                // the diff, is logged to the console and shown as an error toast. Nothing is
                // rethrown to the callers.
                Console.WriteLine(ex);
                Toaster.Add("We were unable to process your submission. Please, try later.", Severity.Error);
            }

            // Recomputed after every save, whether it succeeded or failed, from the plan's status
            // at that moment.
            isEditable = ProjectDesignReviewPlan.Status != "approved" && PmRole != "reviewer";
            // A refresh is requested after both a success and a failure.
            RefreshPage.CallRequestRefresh();
        }
        /// <summary>
        /// Handler for the year select. It waits for OnProjectYearsChange to finish and then
        /// requests a page refresh.
        /// </summary>
        public async void ProjectYearChange(int year)
        {
            await OnProjectYearsChange(year);
            RefreshPage.CallRequestRefresh();
        }
        #endregion
    }
}
