/*
 * Shows and edits the project-side dairy GHG quantification entries of a PDRP, with one table row
 * per entry and a side drawer for viewing, adding or editing a single entry. On each parameter set
 * it takes the dairy section from ProjectDesignReviewPlan, keeps a JSON snapshot of it, collects
 * the GhgFields in use and works out whether editing is allowed. Row components and the drawer
 * report edits and deletes back through OnActiveDairyGhgChange and OnDeleteDairy, which change the
 * local list and then call OnSave. OnSave diffs the list against the snapshot, sends the whole
 * section through MediatR, records a change entry, shows a toast and asks the page to refresh.
 * When the URI holds "/dairy/", the drawer opens after the first render for the entry named by
 * GhgId, or for a new entry when GhgId is empty.
 */
#pragma warning disable 1591

namespace BrideNex.Program.Manager.Client.Pages.PDRP.GHG
{
    #line hidden
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using System.Net.Http.Json;
    using System.Security.Claims;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Authorization;
    using Microsoft.AspNetCore.Components.Forms;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Routing;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.AspNetCore.Components.Web.Virtualization;
    using Microsoft.AspNetCore.Components.WebAssembly.Http;
    using Microsoft.Extensions.Configuration;
    using Microsoft.JSInterop;
    using Newtonsoft.Json;
    using global::BlazorDownloadFile;
    using global::Zaldetor.Model.CFT.Misc;
    using global::Zaldetor.Model.Projects;
    using global::Zaldetor.Model.Projects.PDRP;
    using global::Zaldetor.Model.Users;
    using global::BrideNex.Program.Manager.Client;
    using global::BrideNex.Program.Manager.Client.Pages.PDRP;
    using global::MudBlazor;
    using Zaldetor.Model.Projects.PDRP.GHG;
    using MediatR;
    using BrideNex.Commons.Client.Commands;
    using System.Runtime.CompilerServices;
    using Model = global::Zaldetor.Model;
    using Zaldetor.Model.CFT.Dairys;
    using BrideNex.Commons.Client.CFT.GHG.Dairy;
    using BrideNex.Commons.Client.Shared.Projects;
    using BrideNex.Commons.Client.CFT.GHG;
    using BrideNex.Commons.Client.Forms.Projects;
    using ChangeHistory = BrideNex.Commons.Client.Forms.Projects.ChangeHistory;



    /// <summary>
    /// GHG View for the Project Dairy PDRP
    /// </summary>
    public class ProjectDairyQuantificationView : BasePDRPChangeRecord
    {
        /// <summary>
        /// Working copy of the dairy section; after OnParametersSet it is the same object the plan
        /// holds, so edits to its Ghg list also change the plan's list.
        /// </summary>
        ProjectDairyQuantification projectDairyQuantification = new();
        /// <summary>
        /// Placeholder instance until the first render, when the reference capture in
        /// BuildRenderTree replaces it with the drawer actually shown.
        /// </summary>
        DairyGhgDrawer DairyViewEdit = new();

        /// <summary>
        /// PM User Role
        /// </summary>
        [Parameter]
        public string PmRole { get; set; } = string.Empty;

        /// <summary>
        /// Shows the success and error toasts raised by OnSave.
        /// </summary>
        [Inject]
        private ISnackbar Toaster { get; set; } = null!;


        /// <summary>
        /// Id of the entry to open in the drawer when the URI points at a dairy form; empty means
        /// the drawer opens to add a new entry.
        /// </summary>
        [Parameter]
        public string GhgId { get; set; } = string.Empty;

        /// <summary>
        /// Distinct fields used across all entries, rebuilt by GetSelectedGHGField and passed to
        /// every row and to the drawer.
        /// </summary>
        private List<GhgField> ghgSelectedField = new List<GhgField>();
        /// <summary>
        /// JSON snapshot taken at parameter set time; OnSave deserializes it as the "before" side
        /// of the change diff, and it is not refreshed after a save, so later saves still diff
        /// against this snapshot.
        /// </summary>
        private string quantification = string.Empty;

        /// <summary>
        /// False when the plan status is "approved" or the role is "reviewer"; both checks are
        /// exact, case-sensitive string comparisons.
        /// </summary>
        private bool isEditable;
        /// <summary>
        /// Two-way bound to the drawer's Open parameter, so the drawer closing itself writes false
        /// back here.
        /// </summary>
        private bool viewDairyEdit;
        /// <summary>
        /// Items bound to the table; once initialized it refers to the same list as
        /// projectDairyQuantification.Ghg, not a copy.
        /// </summary>
        private List<DairyGhg> dairyGhgData = new List<DairyGhg>();
        private bool isDairyGhgDataInitialized = false;

        /// <summary>
        /// Every parameter set throws away local state and rebuilds it from
        /// ProjectDesignReviewPlan, so the plan object is the source of truth between saves.
        /// </summary>
        protected override void OnParametersSet()
        {
            projectDairyQuantification = ProjectDesignReviewPlan.ProjectGhgQuantification.Dairy;
            quantification = JsonConvert.SerializeObject(projectDairyQuantification);
            // For example, status "draft" with role "manager" gives true, while status "approved"
            // gives false whatever the role.
            isEditable = ProjectDesignReviewPlan.Status != "approved" && PmRole != "reviewer";
            GetSelectedGHGField();
            isDairyGhgDataInitialized = false;
            InitializeOrUpdateDairyGhgData();
        }

        private void InitializeOrUpdateDairyGhgData()
        {
            // A parameter set or a drawer close resets the flag and rebinds to whatever list
            // projectDairyQuantification holds then.
            if (!isDairyGhgDataInitialized)
            {
                dairyGhgData = projectDairyQuantification.Ghg;
                isDairyGhgDataInitialized = true;
            }
        }

        /// <summary>
        /// Wired to both each row's DairyQuantification and the page-level drawer, so closing
        /// either one rebinds the table.
        /// </summary>
        private void OnDrawerClose()
        {
            isDairyGhgDataInitialized = false;
            InitializeOrUpdateDairyGhgData();
        }
        /// <summary>
        /// The drawer can only be prepared once the reference capture has stored the rendered
        /// drawer instance, which happens during the first render, so the URI check waits until
        /// then and runs once.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                NavigateToFormAction();
            }
        }

        /// <summary>
        /// Flattens the Fields of every entry and keeps first-seen order, dropping repeats by
        /// List.Contains (GhgField's equality); entries with [A, B] and [B, C] give [A, B, C], and
        /// no entries give an empty list.
        /// </summary>
        private void GetSelectedGHGField()
        {
            ghgSelectedField = new List<GhgField>();
            foreach (var ghgField in projectDairyQuantification.Ghg.Select(c => c.Fields).ToList().SelectMany(d => d).ToList().ToList())
            {
                if (!ghgSelectedField.Contains(ghgField))
                {
                    ghgSelectedField.Add(ghgField);
                }
            }
        }

        private void NavigateToFormAction()
        {
            // Plain substring match on the full URI, so any URI containing "/dairy/" opens the
            // drawer.
            if (NavigationManager.Uri.Contains("/dairy/"))
            {
                viewDairyEdit = true;
                // Re-renders at once so the drawer receives Open = true before it is prepared.
                StateHasChanged();
                if (!string.IsNullOrEmpty(GhgId))
                {
                    // When no entry has this Id, ghg is null and index is -1, so the title ends in
                    // "Dairy Quantification 0"; otherwise a match at index 2 shows "Dairy
                    // Quantification 3".
                    var ghg = projectDairyQuantification.Ghg.Where(c => c.Id == GhgId).FirstOrDefault();
                    var index = projectDairyQuantification.Ghg.FindIndex(c => c.Id == GhgId);
                    DairyViewEdit.Prepare(ghg, $"{Project.TitleComponents.Entity} V{ProjectDesignReviewPlan.MajorVersion}.{ProjectDesignReviewPlan.MinorVersion} / GHG / Project / Dairy / Dairy Quantification {index + 1}", "projectDairyQuantification", GhgId);
                }
                else
                {
                    DairyViewEdit.Prepare(null, $"{Project.TitleComponents.Entity} V{ProjectDesignReviewPlan.MajorVersion}.{ProjectDesignReviewPlan.MinorVersion} / GHG / Project / Dairy / Add New Dairy Quantification", "projectDairyQuantification");
                }
            }
        }

        /// <summary>
        /// Called from a row's OnActiveChange; a validated entry is moved to "pending" before it is
        /// stored and saved.
        /// </summary>
        private async Task OnActiveDairyGhgChange(DairyGhg dairyghg, bool isValidated)
        {
            if (isValidated)
            {
                dairyghg.Status = "pending";
            }
            // Entries are matched by Id; when none matches, nothing is stored, saved or
            // re-rendered.
            var index = projectDairyQuantification.Ghg.FindIndex(d => d.Id == dairyghg.Id);
            if (index != -1)
            {
                projectDairyQuantification.Ghg[index] = dairyghg;
                await OnSave();
                StateHasChanged();
            }
        }

        /// <summary>
        /// An exception thrown before OnSave's own try, such as from First, is returned to the
        /// caller through the task.
        /// </summary>
        private async Task OnDeleteDairy(DairyGhg ghg)
        {
            // The entry is removed from the local list before saving, and it stays removed even
            // when OnSave reports failure, because OnSave catches its own errors; the field list
            // is rebuilt afterwards since the removed entry may have been the only one using some
            // fields.
            projectDairyQuantification.Ghg.Remove(projectDairyQuantification.Ghg.First(x => x.Id == ghg.Id));
            await OnSave();
            GetSelectedGHGField();
        }

        private async Task OnSave()
        {
            try
            {
                // A failure here or in the diff is caught below and reported as an error toast,
                // like a rejected server response.
                var oldData = JsonConvert.DeserializeObject<ProjectDairyQuantification>(quantification);
                // Diffs the current entries against the snapshot taken at the last parameter set;
                // the result is used only after the server accepts the save.
                var properties = ChangeHistory.DairyGHGChangeHistory.GetChangedPropertyDairyGhg("projectDairyQuantification", projectDairyQuantification.Ghg, oldData.Ghg);
                // Puts the edited section back on the plan so the command sends the same object
                // the page shows.
                ProjectDesignReviewPlan.ProjectGhgQuantification.Dairy = projectDairyQuantification;
                var response = await Mediatr.Send(new EditPdrpRequestCommand()
                {
                    Id = ProjectDesignReviewPlan.Id,
                    PartitionId = ProjectDesignReviewPlan.ProjectPeriodId,
                    Data = new KeyValuePair<string, object>("ProjectDairyQuantification", ProjectDesignReviewPlan.ProjectGhgQuantification.Dairy),
                    Section = "projectGhgQuantification/dairy"
                });
                // A response without success is turned into an exception so it takes the same
                // error path as a thrown failure.
                if (!response.Data.IsSuccess)
                {
                    throw new Exception("The server was unable to process this request. Please, try later.");
                }
                // Reached only on success, so a failed save leaves no change record.
                CreatePDRPChangeRecord(properties, "GHG", true);
                Toaster.Add("Your changes were submitted.", Severity.Success);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                Toaster.Add("We were unable to process your submission. Please, try later.", Severity.Error);
            }
            // Runs after both success and failure, recomputing editability from the plan's current
            // status, then asks the page to refresh.
            isEditable = ProjectDesignReviewPlan.Status != "approved" && PmRole != "reviewer";
            RefreshPage.CallRequestRefresh();
        }
        /// <summary>
        /// Bound to the year selector; the base class's OnProjectYearsChange is awaited before the
        /// page refresh is requested.
        /// </summary>
        public async void ProjectYearChange(int year)
        {
            await OnProjectYearsChange(year);
            RefreshPage.CallRequestRefresh();
        }


        [Inject]
        private NavigationManager NavigationManager { get; set; } = null!;

        /// <summary>
        /// OnSave and ProjectYearChange call CallRequestRefresh on this service.
        /// </summary>
        [Inject]
        private BrideNex.Commons.Client.Services.IRefreshRequestService RefreshPage { get; set; } = null!;

        /// <summary>
        /// Lays out a header row with the year selector, then the entry table only when there are
        /// entries, then the drawer, which is always present and opened through viewDairyEdit.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<global::MudBlazor.MudGrid>(0);
            __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                __builder2.OpenComponent<global::MudBlazor.MudItem>(2);
                __builder2.AddAttribute(3, "lg", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(12));
                __builder2.AddAttribute(4, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<global::MudBlazor.MudText>(5);
                    __builder3.AddAttribute(6, "Typo", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(global::MudBlazor.Typo.h5));
                    __builder3.AddAttribute(7, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                    {
                        __builder4.AddMarkupContent(8, "<b>Quantifying Project GHG - Dairys</b>");
                    }
                    ));
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(9, "\r\n    ");
                __builder2.OpenComponent<global::MudBlazor.MudItem>(10);
                __builder2.AddAttribute(11, "lg", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(12));
                __builder2.AddAttribute(12, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<global::BrideNex.Commons.Client.CFT.GHG.ProjectGhgYearSelect>(13);
                    __builder3.AddAttribute(14, "OnProjectYearChange", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<int>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int>(this, ProjectYearChange)));
                    __builder3.AddAttribute(15, "ProjectYear", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(ProjectDesignReviewPlan.ProjectGhgQuantification.ProjectYear));
                    __builder3.AddAttribute(16, "IsEditable", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(isEditable));
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
            // With no entries the table and its pager are left out and only the header and drawer
            // render.
            if (dairyGhgData.Count > 0)
            {
                __builder.OpenComponent<global::MudBlazor.MudGrid>(17);
                __builder.AddAttribute(18, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                {
                    __builder2.OpenComponent<global::MudBlazor.MudItem>(19);
                    __builder2.AddAttribute(20, "lg", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(12));
                    __builder2.AddAttribute(21, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                    {
                        // Table over dairyGhgData with the "mt-5 ghg-table" class, dense rows and
                        // elevation 0; each row renders a DairyQuantification for its entry.
                        __Blazor.BrideNex.Program.Manager.Client.Pages.PDRP.GHG.ProjectDairyQuantificationView.TypeInference.CreateMudTable_0<Zaldetor.Model.CFT.Dairys.DairyGhg>(__builder3, 22, 23, "mt-5 ghg-table", 24, dairyGhgData, 25, true, 26, 0, 27, (Microsoft.AspNetCore.Components.RenderFragment<Zaldetor.Model.CFT.Dairys.DairyGhg>)((context) => (__builder4) =>
                        {
                            __builder4.OpenComponent<DairyQuantification>(28);
                            __builder4.AddAttribute(29, "BackTitle", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck($"{Project.TitleComponents.Entity} V{ProjectDesignReviewPlan.MajorVersion}.{ProjectDesignReviewPlan.MinorVersion} / GHG / Project / Dairy"));
                            __builder4.AddAttribute(30, "OnDelete", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<Zaldetor.Model.CFT.Dairys.DairyGhg>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Zaldetor.Model.CFT.Dairys.DairyGhg>(this, OnDeleteDairy)));
                            __builder4.AddAttribute(31, "GhgSelectedField", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(ghgSelectedField));
                            __builder4.AddAttribute(32, "IsEditable", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(isEditable));
                            __builder4.AddAttribute(33, "ProjectDesignReviewPlan", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(ProjectDesignReviewPlan));
                            __builder4.AddAttribute(34, "YearOption", "project");
                            __builder4.AddAttribute(35, "BaseComponent", "projectDairyQuantification");
                            // One-based position in the list, so the third entry gets Index 3;
                            // IndexOf searches the list once for each row.
                            __builder4.AddAttribute(36, "Index", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(dairyGhgData.IndexOf(context) + 1));
                            // Because dairyGhgData and Ghg refer to the same list after
                            // initialization, this lookup yields the row's own entry.
                            __builder4.AddAttribute(37, "DairyGhg", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(projectDairyQuantification.Ghg[dairyGhgData.IndexOf(context)]));
                            __builder4.AddAttribute(38, "OnDrawerClose", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, OnDrawerClose)));
                            // Unpacks the row's (entry, validated) tuple and forwards it to
                            // OnActiveDairyGhgChange, which saves on a matching Id.
                            __builder4.AddAttribute(39, "OnActiveChange", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<(Zaldetor.Model.CFT.Dairys.DairyGhg dairyGhg, bool IsValidated)>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<(Zaldetor.Model.CFT.Dairys.DairyGhg dairyGhg, bool IsValidated)>(this, async ((Zaldetor.Model.CFT.Dairys.DairyGhg dairyGhg, bool IsValidated) e) => await OnActiveDairyGhgChange(e.dairyGhg, e.IsValidated))));
                            __builder4.CloseComponent();
                        }
                        ), 40, (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                        {
                            __builder4.OpenComponent<global::MudBlazor.MudTablePager>(41);
                            // Page sizes offered by the pager below the table.
                            __builder4.AddAttribute(42, "PageSizeOptions", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(new int[] {5, 10, 20, 50}));
                            __builder4.AddAttribute(43, "RowsPerPageString", "GHG - Dairys per page");
                            __builder4.CloseComponent();
                        }
                        ));
                    }
                    ));
                    __builder2.CloseComponent();
                }
                ));
                __builder.CloseComponent();
            }
            // The drawer shares the delete and close handlers with the rows, so deleting or
            // closing from it updates the same list and table.
            __builder.OpenComponent<global::BrideNex.Commons.Client.CFT.GHG.Dairy.DairyGhgDrawer>(44);
            __builder.AddAttribute(45, "OnDrawerClose", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, OnDrawerClose)));
            __builder.AddAttribute(46, "YearOption", "project");
            __builder.AddAttribute(47, "OnDelete", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<Zaldetor.Model.CFT.Dairys.DairyGhg>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Zaldetor.Model.CFT.Dairys.DairyGhg>(this, OnDeleteDairy)));
            __builder.AddAttribute(48, "IsShow", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(true));
            __builder.AddAttribute(49, "GhgSelectedField", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(ghgSelectedField));
            __builder.AddAttribute(50, "IsEditable", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(isEditable));
            __builder.AddAttribute(51, "ProjectDesignReviewPlan", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(ProjectDesignReviewPlan));
            __builder.AddAttribute(52, "FormAction", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(BrideNex.Commons.Client.Helper.FormAction.Edit));
            __builder.AddAttribute(53, "Open", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(viewDairyEdit));
            // Writes the drawer's new open state back into viewDairyEdit so the next render does
            // not reopen it.
            __builder.AddAttribute(54, "OpenChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<bool>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => viewDairyEdit = __value, viewDairyEdit))));
            // Stores the rendered drawer in DairyViewEdit so NavigateToFormAction can call Prepare
            // on the live instance.
            __builder.AddComponentReferenceCapture(55, (__value) => {
DairyViewEdit = (BrideNex.Commons.Client.CFT.GHG.Dairy.DairyGhgDrawer)__value;
            }
            );
            __builder.CloseComponent();
        }
    }
}
#pragma warning restore 1591
namespace __Blazor.BrideNex.Program.Manager.Client.Pages.PDRP.GHG.ProjectDairyQuantificationView
{
    #line hidden
    /// <summary>
    /// Generic helper that builds the MudTable so its item type comes from the caller's type
    /// argument, here DairyGhg.
    /// </summary>
    internal static class TypeInference
    {
        /// <summary>
        /// Each value is added as a table parameter under its paired sequence number, in the order
        /// the caller passes them.
        /// </summary>
        public static void CreateMudTable_0<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, global::System.Collections.Generic.IEnumerable<T> __arg1, int __seq2, global::System.Boolean __arg2, int __seq3, global::System.Int32 __arg3, int __seq4, global::Microsoft.AspNetCore.Components.RenderFragment<T> __arg4, int __seq5, global::Microsoft.AspNetCore.Components.RenderFragment __arg5)
        {
        __builder.OpenComponent<global::MudBlazor.MudTable<T>>(seq);
        __builder.AddAttribute(__seq0, "Class", __arg0);
        __builder.AddAttribute(__seq1, "Items", __arg1);
        __builder.AddAttribute(__seq2, "Dense", __arg2);
        __builder.AddAttribute(__seq3, "Elevation", __arg3);
        __builder.AddAttribute(__seq4, "RowTemplate", __arg4);
        __builder.AddAttribute(__seq5, "PagerContent", __arg5);
        __builder.CloseComponent();
        }
    }
}
#pragma warning restore 1591
