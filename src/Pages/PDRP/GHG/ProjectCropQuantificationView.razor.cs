/*
 * Renders the project-year crop GHG page. It shows a header with a year selector, a paged table
 * with one CropQuantification row per crop entry when any exist, and a CropGhgDrawer for adding or
 * editing an entry. Each time parameters are set, it takes the plan's crop quantification, keeps a
 * JSON snapshot of it, recomputes editability and the distinct field list, and points the table at
 * the entry list. Row status changes and deletions edit that list, then OnSave compares it with
 * the snapshot, sends an EditPdrpRequestCommand, records the changed properties and asks the page
 * to refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BrideNex.Commons.Client.Services;
using MudBlazor;
using Zaldetor.Model.Projects.PDRP;
using Zaldetor.Model.CFT.Crops;
using Zaldetor.Model.CFT.Misc;
using Zaldetor.Model.Projects.PDRP.GHG;
using Newtonsoft.Json;
using MediatR;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Forms.Projects.ChangeHistory;
using BrideNex.Commons.Client.Shared.Projects;
using BrideNex.Shared.Responses.Base;
using BrideNex.Commons.Client.CFT.GHG.Crop;
using BrideNex.Commons.Client.Helper;
using BrideNex.Commons.Client.CFT.GHG;

namespace BrideNex.Program.Manager.Client.Pages.PDRP.GHG
{
    public class ProjectCropQuantificationView : BasePDRPChangeRecord
    {
        [Inject]
        private ISnackbar Toaster { get; set; }


        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private IRefreshRequestService RefreshPage { get; set; }

        [Parameter]
        public string PmRole { get; set; } = string.Empty;
      
        [Parameter]
        public string GhgId { get; set; } = string.Empty;

        /// <summary>
        /// Set in OnParametersSet to the plan's crop quantification; every later read and edit of
        /// entries goes through its Ghg list.
        /// </summary>
        ProjectCropQuantification projectCropQuantification = new ProjectCropQuantification();
        /// <summary>
        /// Holds an unrendered instance until the reference capture in BuildRenderTree assigns the
        /// rendered drawer, which is why Prepare is only called after the first render.
        /// </summary>
        CropGhgDrawer CropViewEdit = new CropGhgDrawer();
        /// <summary>
        /// Distinct fields used across all entries, passed to every row and to the drawer.
        /// </summary>
        List<GhgField> ghgSelectedField = new List<GhgField>();

        /// <summary>
        /// JSON taken in OnParametersSet; OnSave deserializes it as the old data when building the
        /// change history.
        /// </summary>
        string quantification = string.Empty;
        /// <summary>
        /// True only when the plan status is not "approved" and the role is not "reviewer"; for
        /// example, status "approved" with any role gives false.
        /// </summary>
        private bool isEditable;

        /// <summary>
        /// After initialization this refers to projectCropQuantification.Ghg, so an index found in
        /// it is also a valid index into Ghg.
        /// </summary>
        List<CropGhg> cropGhgData = new List<CropGhg>();
        /// <summary>
        /// Bound to the drawer's Open parameter; OpenChanged writes the drawer's own open and close
        /// back here.
        /// </summary>
        private bool viewCropEdit = false;
        /// <summary>
        /// While true, InitializeOrUpdateCropGhgData leaves cropGhgData alone, so callers set it to
        /// false first to force re-pointing.
        /// </summary>
        private bool isCropGhgDataInitialized = false;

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
                        textBuilder.AddMarkupContent(8, "<b>Quantifying Project GHG - Crops</b>");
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

            // The table appears only when there are entries, but the drawer below is rendered
            // either way so a first entry can still be added.
            if (cropGhgData.Count > 0)
            {
                builder.OpenComponent<MudGrid>(17);
                builder.AddAttribute(18, "ChildContent", (RenderFragment)(gridBuilder =>
                {
                    gridBuilder.OpenComponent<MudItem>(19);
                    gridBuilder.AddAttribute(20, "lg", 12);
                    gridBuilder.AddAttribute(21, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        itemBuilder.OpenComponent<MudTable<CropGhg>>(22);
                        itemBuilder.AddAttribute(23, "Class", "mt-5 ghg-table");
                        itemBuilder.AddAttribute(24, "Items", cropGhgData);
                        itemBuilder.AddAttribute(25, "Hover", true);
                        itemBuilder.AddAttribute(26, "Elevation", 0);
                        itemBuilder.AddAttribute(27, "RowTemplate", (RenderFragment<CropGhg>)(context => rowBuilder =>
                        {
                            rowBuilder.OpenComponent<CropQuantification>(28);
                            rowBuilder.AddAttribute(29, "BackTitle", $"{Project.TitleComponents.Entity} V{ProjectDesignReviewPlan.MajorVersion}.{ProjectDesignReviewPlan.MinorVersion} / GHG / Project / Crop");
                            rowBuilder.AddAttribute(30, "OnDelete", EventCallback.Factory.Create<CropGhg>(this, OnDeleteCrop));
                            rowBuilder.AddAttribute(31, "GhgSelectedField", ghgSelectedField);
                            rowBuilder.AddAttribute(32, "OnDrawerClose", EventCallback.Factory.Create(this, OnDrawerClose));
                            rowBuilder.AddAttribute(33, "IsEditable", isEditable);
                            rowBuilder.AddAttribute(34, "ProjectDesignReviewPlan", ProjectDesignReviewPlan);
                            rowBuilder.AddAttribute(35, "YearOption", "project");
                            rowBuilder.AddAttribute(36, "BaseComponent", "projectCropQuantification");
                            // Row numbers start at 1; IndexOf returns the first equal entry, so
                            // the third item in the list shows as 3.
                            rowBuilder.AddAttribute(37, "Index", cropGhgData.IndexOf(context) + 1);
                            // Takes the entry at the same position in Ghg, which is the row's own
                            // item because cropGhgData refers to that list.
                            rowBuilder.AddAttribute(38, "CropGhg", projectCropQuantification.Ghg[cropGhgData.IndexOf(context)]);
                            // Unpacks the (entry, validated) tuple the row raises into the two
                            // arguments OnActiveCropGhgChange takes.
                            rowBuilder.AddAttribute(39, "OnActiveChange", EventCallback.Factory.Create<(CropGhg, bool)>(this, e => OnActiveCropGhgChange(e.Item1, e.Item2)));
                            rowBuilder.CloseComponent();
                        }));
                        itemBuilder.AddAttribute(40, "PagerContent", (RenderFragment)(pagerBuilder =>
                        {
                            pagerBuilder.OpenComponent<MudTablePager>(41);
                            pagerBuilder.AddAttribute(42, "PageSizeOptions", new int[] { 5, 10, 20, 50 });
                            pagerBuilder.AddAttribute(43, "RowsPerPageString", "GHG - Crops per page");
                            pagerBuilder.CloseComponent();
                        }));
                        itemBuilder.CloseComponent();
                    }));
                    gridBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }

            builder.OpenComponent<CropGhgDrawer>(44);
            builder.AddAttribute(45, "OnDrawerClose", EventCallback.Factory.Create(this, OnDrawerClose));
            builder.AddAttribute(46, "YearOption", "project");
            builder.AddAttribute(47, "OnDelete", EventCallback.Factory.Create<CropGhg>(this, OnDeleteCrop));
            builder.AddAttribute(48, "IsShow", true);
            builder.AddAttribute(49, "GhgSelectedField", ghgSelectedField);
            builder.AddAttribute(50, "IsEditable", isEditable);
            builder.AddAttribute(51, "ProjectDesignReviewPlan", ProjectDesignReviewPlan);
            builder.AddAttribute(52, "FormAction", FormAction.Edit);
            builder.AddAttribute(53, "Open", viewCropEdit);
            // Keeps viewCropEdit in step when the drawer closes itself, so the next render doesn't
            // reopen it.
            builder.AddAttribute(54, "OpenChanged", EventCallback.Factory.Create<bool>(this, value => viewCropEdit = value));
            // Stores the rendered drawer so NavigateToFormAction can call Prepare on it.
            builder.AddComponentReferenceCapture(55, value => CropViewEdit = (CropGhgDrawer)value);
            builder.CloseComponent();
        }

        private void InitializeOrUpdateCropGhgData()
        {
            if (!isCropGhgDataInitialized)
            {
                cropGhgData = projectCropQuantification.Ghg;
                isCropGhgDataInitialized = true;
            }
        }

        /// <summary>
        /// Forces cropGhgData to be re-pointed at the current Ghg list after the drawer closes, so
        /// the table shows what the drawer changed.
        /// </summary>
        private void OnDrawerClose()
        {
            isCropGhgDataInitialized = false;
            InitializeOrUpdateCropGhgData();
        }

        protected override void OnParametersSet()
        {
            // Must come before the snapshot and GetSelectedGHGField, which both read
            // projectCropQuantification.
            projectCropQuantification = ProjectDesignReviewPlan.ProjectGhgQuantification.Crop;
            // The snapshot is what OnSave later treats as the unchanged data.
            quantification = JsonConvert.SerializeObject(projectCropQuantification);
            isEditable = (ProjectDesignReviewPlan.Status != "approved") && (this.PmRole != "reviewer");

            GetSelectedGHGField();
            isCropGhgDataInitialized = false;
            InitializeOrUpdateCropGhgData();
        }

        /// <summary>
        /// Flattens the Fields of every entry and keeps each field once, in first-seen order, using
        /// GhgField's equality. For example, entries with fields [A, B] and [B, C] give [A, B, C].
        /// </summary>
        private void GetSelectedGHGField()
        {
            ghgSelectedField = new List<GhgField>();

            foreach (GhgField field in projectCropQuantification.Ghg.Select(c => c.Fields).ToList().SelectMany(c => c).ToList())
            {
                if (!ghgSelectedField.Contains(field))
                {
                    ghgSelectedField.Add(field);
                }
            }
        }

        protected override void OnAfterRender(bool firstRender)
        {
            // Runs only on the first render, because the drawer reference exists only after
            // rendering.
            if (firstRender)
            {
                NavigateToFormAction();
             
            }

        }

        private void NavigateToFormAction()
        {
            // Any URL containing "/crop/" opens the drawer; StateHasChanged re-renders with Open
            // set to true.
            if (NavigationManager.Uri.Contains($"/crop/"))
            {
                viewCropEdit = true;
                StateHasChanged();

                if (!string.IsNullOrEmpty(GhgId))
                {
                    // With no entry matching GhgId, edit is null and FindIndex gives -1, so the
                    // title ends in "Crop Quantification 0".
                    var edit = projectCropQuantification.Ghg.Where(c => c.Id == GhgId).FirstOrDefault();
                    int index = projectCropQuantification.Ghg.FindIndex(c => c.Id == GhgId);
                    CropViewEdit.Prepare(edit, $"{Project.TitleComponents.Entity} V{ProjectDesignReviewPlan.MajorVersion}.{ProjectDesignReviewPlan.MinorVersion} / GHG / Project / Crop / Crop Quantification {index + 1}", BaseComponent: "projectCropQuantification", GhgId);
                }
                else
                {
                    // Passing null prepares the drawer for a new entry, titled "Add New Crop
                    // Quantification".
                    CropViewEdit.Prepare(null, $"{Project.TitleComponents.Entity} V{ProjectDesignReviewPlan.MajorVersion}.{ProjectDesignReviewPlan.MinorVersion} / GHG / Project / Crop / Add New Crop Quantification", BaseComponent: "projectCropQuantification");
                }
            }
        }


        private async Task OnActiveCropGhgChange(CropGhg cropghg, bool isValidated)
        {
            // Only a validated change resets the entry's status to "pending"; otherwise the status
            // is kept as it is.
            if (isValidated)
            {
                cropghg.Status = "pending";
            }

            // The entry is matched by Id; if no entry has that Id, nothing is replaced, saved or
            // re-rendered.
            int index = projectCropQuantification.Ghg.FindIndex(c => c.Id == cropghg.Id);
            if (index != -1)
            {
                projectCropQuantification.Ghg[index] = cropghg;
                await OnSave();
                StateHasChanged();
            }
        }

        private async Task OnDeleteCrop(CropGhg ghg)
        {
            // First throws if no entry has the Id. The caller gets that exception through the
            // returned task.
            projectCropQuantification.Ghg.Remove(projectCropQuantification.Ghg.First(x => x.Id == ghg.Id));
            // Saves the shorter list, then rebuilds the field list, since fields used only by the
            // removed entry should drop out.
            await OnSave();
            GetSelectedGHGField();
        }

        /// <summary>
        /// Any exception in the try block, including a failed deserialization, comparison, send or
        /// a non-success response, is logged and shown as an error toast. Editability and the page
        /// refresh run whether the save succeeds or fails.
        /// </summary>
        private async Task OnSave()
        {
            try
            {
                ProjectCropQuantification oldData = JsonConvert.DeserializeObject<ProjectCropQuantification>(quantification);

                // Compares the current entries with the snapshot's entries under the key
                // "projectCropQuantification".
                List<PDRPChangedProperty> properties = CropGHGChangeHistory.GetChangedPropertyCropGhg("projectCropQuantification", projectCropQuantification.Ghg, oldData.Ghg);

                // The plan is updated before the request is sent, so it already holds the new data
                // if the request then fails.
                ProjectDesignReviewPlan.ProjectGhgQuantification.Crop = projectCropQuantification;

                    EditPdrpRequestCommand command = new EditPdrpRequestCommand();
                    command.Id = ProjectDesignReviewPlan.Id;
                    command.PartitionId = ProjectDesignReviewPlan.ProjectPeriodId;
                    // The server receives the whole crop quantification under this key, for the
                    // "projectGhgQuantification/crop" section.
                    command.Data = new KeyValuePair<string, object>("ProjectCropQuantification", ProjectDesignReviewPlan.ProjectGhgQuantification.Crop);
                    command.Section = "projectGhgQuantification/crop";

                    DataCommandClientResponse<ApiResponseDto> response = await Mediatr.Send(command);
                    if (!response.Data.IsSuccess)
                    {
                        // Thrown so that a rejected request takes the same error path as any other
                        // failure.
                        throw new Exception("The server was unable to process this request. Please, try later.");
                    }

                // Reached only after a successful response, so a change record is written only for
                // saved data.
                CreatePDRPChangeRecord(properties, "GHG", true);
                Toaster.Add("Your changes were submitted.", Severity.Success);
          }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                Toaster.Add("We were unable to process your submission. Please, try later.", Severity.Error);
            }

            // Recomputed from the plan's current status after the save attempt.
            isEditable = (ProjectDesignReviewPlan.Status != "approved") && (this.PmRole != "reviewer");
            RefreshPage.CallRequestRefresh();
        }

        /// <summary>
        /// Runs as async void, so the year selector's callback does not wait for it; the refresh is
        /// requested only after OnProjectYearsChange finishes.
        /// </summary>
        public async void ProjectYearChange(int year)
        {
            await OnProjectYearsChange(year);
            RefreshPage.CallRequestRefresh();
        }
    }
}
