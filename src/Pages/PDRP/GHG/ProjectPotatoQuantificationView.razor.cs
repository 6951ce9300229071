using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Newtonsoft.Json;
using Zaldetor.Model.CFT.Potatos;
using Zaldetor.Model.Projects.PDRP;
using Zaldetor.Model.Projects.PDRP.GHG;
using Zaldetor.Model.CFT.Misc;
using BrideNex.Commons.Client.Forms.Projects.ChangeHistory;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.CFT.GHG.Potato;
using BrideNex.Commons.Client.Helper;
using BrideNex.Commons.Client.CFT.GHG;
using BrideNex.Commons.Client.Services;

namespace BrideNex.Program.Manager.Client.Pages.PDRP.GHG
{
    /// <summary>
    /// Page for a plan's project potato GHG quantification. It shows a project year selector, a
    /// paged table with one row per entry, and a single edit drawer, and saves the whole potato
    /// section on every edit or delete.
    /// </summary>
    public class ProjectPotatoQuantificationView : BrideNex.Commons.Client.Shared.Projects.BasePDRPChangeRecord
    {
        /// <summary>
        /// Snackbar to pop toaster.
        /// </summary>
        [Inject]
        private ISnackbar? Toaster { get; set; }
        /// <summary>
        /// Navigation Manager to navigate to the desired page.
        /// </summary>
        [Inject]
        private NavigationManager? NavigationManager { get; set; }
        /// <summary>
        /// Role of the PM logged in.
        /// </summary>
        [Parameter]
        public string PmRole { get; set; } = string.Empty;
        /// <summary>
        /// ghg id of the selected potato 
        /// </summary>
        [Parameter]
        public string GhgId { get; set; } = string.Empty;
        [Inject]
        private IRefreshRequestService RefreshPage { get; set; } = default!;
        /// <summary>
        /// Project Potato has the object and methods necessary to call update from API
        /// </summary>
        private ProjectPotatoQuantification projectPotatoQuantification = new ProjectPotatoQuantification();
        /// <summary>
        /// Potato edit drawer
        /// </summary>
        private PotatoGhgDrawer PotatoViewEdit = new PotatoGhgDrawer();

        /// <summary>
        /// selected ghg field from the potato
        /// </summary>
        private List<GhgField> ghgSelectedField = new List<GhgField>();
        /// <summary>
        /// Serialized quantification to control changes to allow initial synchronization.
        /// </summary>
        private string quantification = string.Empty;

        /// <summary>
        /// Is component editable at first render.
        /// </summary>
        private bool isEditable;
        /// <summary>
        /// altering the editing behaviour
        /// </summary>
        private bool viewPotatoEdit;
        /// <summary>
        /// potato Ghg data 
        /// </summary>
        private List<PotatoGhg> potatoGhgData = new List<PotatoGhg>();
        /// <summary>
        /// ready to initialize again
        /// </summary>
        private bool isPotatoGhgDataInitialized;

        /// <summary>
        /// Builds the page layout: title, project year selection, potato table and edit drawer.
        /// </summary>
        /// <param name="builder">Render tree builder.</param>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudGrid>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(2);
                grid.AddAttribute(3, "lg", 12);
                grid.AddAttribute(4, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudText>(5);
                    item.AddAttribute(6, "Typo", Typo.h5);
                    item.AddAttribute(7, "ChildContent", (RenderFragment)(text =>
                    {
                        text.AddMarkupContent(8, "<b>Quantifying Project GHG - Potatos</b>");
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
                grid.OpenComponent<MudItem>(10);
                grid.AddAttribute(11, "lg", 12);
                grid.AddAttribute(12, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<ProjectGhgYearSelect>(13);
                    item.AddAttribute(14, "OnProjectYearChange", EventCallback.Factory.Create<int>(this, ProjectYearChange));
                    // The selector shows the year stored on the plan. Changes go through
                    // ProjectYearChange, not through this value.
                    item.AddAttribute(15, "ProjectYear", ProjectDesignReviewPlan.ProjectGhgQuantification.ProjectYear);
                    item.AddAttribute(16, "IsEditable", isEditable);
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();

            // The table is rendered only when there are entries. The drawer below is always
            // rendered, so its reference exists for NavigateToFormAction and for adding the first
            // entry.
            if (potatoGhgData.Count > 0)
            {
                builder.OpenComponent<MudGrid>(17);
                builder.AddAttribute(18, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudItem>(19);
                    grid.AddAttribute(20, "lg", 12);
                    grid.AddAttribute(21, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudTable<PotatoGhg>>(22);
                        item.AddAttribute(23, "Class", "mt-5 ghg-table");
                        item.AddAttribute(24, "Items", potatoGhgData);
                        item.AddAttribute(25, "Hover", true);
                        item.AddAttribute(26, "Elevation", 0);
                        item.AddAttribute(27, "RowTemplate", (RenderFragment<PotatoGhg>)(context => row =>
                        {
                            row.OpenComponent<PotatoQuantification>(28);
                            row.AddAttribute(29, "BackTitle", $"{this.Project.TitleComponents.Entity} V{this.ProjectDesignReviewPlan.MajorVersion}.{this.ProjectDesignReviewPlan.MinorVersion} / GHG / Project / Potato");
                            row.AddAttribute(30, "OnDelete", EventCallback.Factory.Create<PotatoGhg>(this, OnDeletePotato));
                            row.AddAttribute(31, "GhgSelectedField", ghgSelectedField);
                            // Rows follow isEditable, like the year selector and the drawer.
                            row.AddAttribute(32, "IsEditable", isEditable);
                            row.AddAttribute(33, "ProjectDesignReviewPlan", ProjectDesignReviewPlan);
                            row.AddAttribute(34, "OnDrawerClose", EventCallback.Factory.Create(this, OnDrawerClose));
                            row.AddAttribute(35, "YearOption", "project");
                            row.AddAttribute(36, "BaseComponent", "projectPotatoQuantification");
                            row.AddAttribute(37, "Index", potatoGhgData.IndexOf(context) + 1);
                            // The row gets the entry from Ghg by the context's position in
                            // potatoGhgData. This relies on both lists being the same instance, as
                            // set in InitializeOrUpdatePotatoGhgData.
                            row.AddAttribute(38, "PotatoGhg", projectPotatoQuantification.Ghg[potatoGhgData.IndexOf(context)]);
                            row.AddAttribute(39, "OnActiveChange", EventCallback.Factory.Create<(PotatoGhg, bool)>(this, async e => await OnActivePotatoGhgChange(e.Item1, e.Item2)));
                            row.CloseComponent();
                        }));
                        item.AddAttribute(40, "PagerContent", (RenderFragment)(pager =>
                        {
                            pager.OpenComponent<MudTablePager>(41);
                            pager.AddAttribute(42, "PageSizeOptions", new int[] { 5, 10, 20, 50 });
                            pager.AddAttribute(43, "RowsPerPageString", "GHG - Potatos per page");
                            pager.CloseComponent();
                        }));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                builder.CloseComponent();
            }

            builder.OpenComponent<PotatoGhgDrawer>(44);
            builder.AddAttribute(45, "OnDrawerClose", EventCallback.Factory.Create(this, OnDrawerClose));
            builder.AddAttribute(46, "YearOption", "project");
            builder.AddAttribute(47, "OnDelete", EventCallback.Factory.Create<PotatoGhg>(this, OnDeletePotato));
            builder.AddAttribute(48, "IsShow", true);
            builder.AddAttribute(49, "GhgSelectedField", ghgSelectedField);
            builder.AddAttribute(50, "IsEditable", isEditable);
            builder.AddAttribute(51, "ProjectDesignReviewPlan", ProjectDesignReviewPlan);
            builder.AddAttribute(52, "FormAction", FormAction.Edit);
            builder.AddAttribute(53, "Open", viewPotatoEdit);
            builder.AddAttribute(54, "OpenChanged", EventCallback.Factory.Create<bool>(this, value => viewPotatoEdit = value));
            // Keeps PotatoViewEdit pointing at the rendered drawer instance, replacing the
            // placeholder created in the field initializer.
            builder.AddComponentReferenceCapture(55, value => PotatoViewEdit = (PotatoGhgDrawer)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Load required resources before the first render.
        /// </summary>
        protected override void OnParametersSet()
        {
            projectPotatoQuantification = ProjectDesignReviewPlan.ProjectGhgQuantification.Potato;
            // Baseline snapshot of the section as received from the plan. OnSave deserializes it
            // and compares it with the edited list to build the change history. It is retaken on
            // every parameter set.
            quantification = JsonConvert.SerializeObject(projectPotatoQuantification);
            // The page is editable unless the plan is "approved" or the PM role is "reviewer".
            // Both compares are exact and case-sensitive.
            isEditable = ProjectDesignReviewPlan.Status != "approved" && PmRole != "reviewer";
            GetSelectedGHGField();
            isPotatoGhgDataInitialized = false;
            InitializeOrUpdatePotatoGhgData();
        }

  
        /// <summary>
        /// Initializes or resets tThe potato Ghg data if it has not been initialized yet.
        /// </summary>
        private void InitializeOrUpdatePotatoGhgData()
        {
            // The guard keeps repeated calls from repointing the table; a parameter set and
            // OnDrawerClose reset it.
            if (!isPotatoGhgDataInitialized)
            {
                // This holds the same list object as projectPotatoQuantification.Ghg, not a copy.
                // Row indexes found in potatoGhgData are therefore valid in Ghg (the row's PotatoGhg), and
                // removals from Ghg show up in the table.
                potatoGhgData = projectPotatoQuantification.Ghg;
                isPotatoGhgDataInitialized = true;
            }
        }

        /// <summary>
        /// Function called when the component is closed
        /// </summary>
        private void OnDrawerClose()
        {
            // Clearing the flag forces potatoGhgData to be re-pointed at the current Ghg list when
            // the drawer closes. The list may have been replaced by a new parameter set.
            isPotatoGhgDataInitialized = false;
            InitializeOrUpdatePotatoGhgData();
        }

        /// <summary>
        /// Load required resources only after the first render.
        /// </summary>
        /// <param name="firstRender">Boolean status at the first render.</param>
        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                // Deferred until after the first render because PotatoViewEdit only holds the
                // rendered drawer once the reference capture in BuildRenderTree has run.
                NavigateToFormAction();
            }
        }

        /// <summary>
        /// Function to get the selected ghg for the component
        /// </summary>
        private void GetSelectedGHGField()
        {
            //if the selected ghg is not there add the ghg selected field
            this.ghgSelectedField = new List<GhgField>();
            // Collects the fields of all entries into one list. The Contains check keeps each
            // field once, in first-seen order, using GhgField's equality.
            foreach (var field in projectPotatoQuantification.Ghg.Select(c => c.Fields).ToList().SelectMany(d => d).ToList())
            {
                if (this.ghgSelectedField.Contains(field) == false)
                {
                    this.ghgSelectedField.Add(field);
                }
            }
        }

        /// <summary>
        /// Function to navigate to potato form action page.
        /// </summary>
        private void NavigateToFormAction()
        {
            // A URL containing "/potato/" opens the drawer directly. With a GhgId it edits that
            // entry; without one it opens for adding a new entry.
            if (NavigationManager!.Uri.Contains("/potato/"))
            {
                this.viewPotatoEdit = true;
                StateHasChanged();

                if (!string.IsNullOrEmpty(this.GhgId))
                {
                    var potatoGhgSelected = projectPotatoQuantification.Ghg.Where(c => c.Id == this.GhgId).FirstOrDefault();
                    // Used for the 1-based title number. If the Id is not found, FindIndex gives
                    // -1 and the title shows 0.
                    var indexGhgSelected = projectPotatoQuantification.Ghg.FindIndex(c => c.Id == this.GhgId);
                    PotatoViewEdit.Prepare(potatoGhgSelected!, $"{this.Project.TitleComponents.Entity} V{this.ProjectDesignReviewPlan.MajorVersion}.{this.ProjectDesignReviewPlan.MinorVersion} / GHG / Project / Potato / Potato Quantification {indexGhgSelected + 1}", "projectPotatoQuantification", this.GhgId, false);
                }
                else
                {
                    this.PotatoViewEdit.Prepare(null!, $"{this.Project.TitleComponents.Entity} V{this.ProjectDesignReviewPlan.MajorVersion}.{this.ProjectDesignReviewPlan.MinorVersion} / GHG / Project / Potato / Add New Potato Quantification", "projectPotatoQuantification");
                }
            }
        }

        /// <summary>
        /// Function to set the active potato GHG
        /// </summary>
        /// <param name="potato">Potato GHG that changed.</param>
        /// <param name="isValidated">Whether the potato GHG passed validation.</param>
        private async Task OnActivePotatoGhgChange(PotatoGhg potato, bool isValidated)
        {
            if (isValidated)
            {
                // A validated entry is put back to "pending" before it is saved.
                potato.Status = "pending";
            }

            // The entry to replace is the one with the same Id. If none has it, nothing is
            // replaced or saved.
            var index = projectPotatoQuantification.Ghg.FindIndex(d => d.Id == potato.Id);
            if (index != -1)
            {
                projectPotatoQuantification.Ghg[index] = potato;
                await OnSave();
                StateHasChanged();
            }
            return;
        }

        /// <summary>
        /// Function to delete a potato ghg
        /// </summary>
        private async Task OnDeletePotato(Zaldetor.Model.CFT.Potatos.PotatoGhg ghg)
        {
            // First requires an entry with this Id to exist. It throws when none is found.
            projectPotatoQuantification.Ghg.Remove(projectPotatoQuantification.Ghg.First(x => x.Id == ghg.Id));
            await OnSave();
            // Rebuilt after removal so that fields used only by the deleted entry drop out of the
            // selected list.
            GetSelectedGHGField();
        }

        /// <summary>
        /// Function to make an api call to save project potato quantification
        /// </summary>
        private async Task OnSave()
        {
            try
            {
                // A fresh object from the snapshot, so the comparison sees the values as they were
                // before any in-place edits to shared entries.
                ProjectPotatoQuantification oldData = JsonConvert.DeserializeObject<ProjectPotatoQuantification>(this.quantification)!;
                var properties = PotatoGHGChangeHistory.GetChangedPropertyPotatoGhg("projectPotatoQuantification", projectPotatoQuantification.Ghg, oldData.Ghg);
                // The edited section is written back into the plan before sending, so the request
                // carries the current data.
                ProjectDesignReviewPlan.ProjectGhgQuantification.Potato = projectPotatoQuantification;
                var response = await Mediatr!.Send(new EditPdrpRequestCommand
                {
                    Id = ProjectDesignReviewPlan.Id,
                    PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                    Data = new KeyValuePair<string, object>("ProjectPotatoQuantification", ProjectDesignReviewPlan.ProjectGhgQuantification.Potato),
                    Section = "projectGhgQuantification/potato"
                });

                // A failed response is turned into an exception so it shows the same error toast
                // as a transport failure. The change record below is written only after a
                // successful response.
                if (!response.Data!.IsSuccess)
                {
                    throw new Exception("The server was unable to process this request. Please, try later.");
                }

                this.CreatePDRPChangeRecord(properties, "GHG", true);
                Toaster!.Add("Your changes were submitted.", Severity.Success);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                Toaster!.Add("We were unable to process your submission. Please, try later.", Severity.Error);
            }
            // Editability is recomputed after every save attempt, whether it succeeded or not,
            // because the plan's status may have changed.
            this.isEditable = (this.ProjectDesignReviewPlan.Status != "approved") && PmRole != "reviewer";
            // Runs whether the save succeeded or failed.
            RefreshPage.CallRequestRefresh();
        }
        /// <summary>
        /// Function to handle project Year Change
        /// </summary>
        /// <param name="year">Selected project year.</param>
        public async void ProjectYearChange(int year)
        {
            // The base class applies the new year. The refresh request is sent only after it
            // completes.
            await OnProjectYearsChange(year);
            RefreshPage.CallRequestRefresh();
        }
    }
}
