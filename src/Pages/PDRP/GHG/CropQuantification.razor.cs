/*
 * Renders one crop emission entry as a card in a grid, then renders a drawer for viewing or
 * editing that crop. The card shows the crop's status, field names, index and total CO2e converted
 * from kilograms to tonnes. Its single button is EDIT when IsEditable is set and VIEW otherwise,
 * and both call ToggleCropDrawer. That method prepares the drawer, reached through a reference
 * captured while rendering, and flips the flag bound to the drawer's Open parameter. Crop changes
 * and deletions raised by the drawer replace the local CropGhg and are then passed on to the
 * parent.
 */
using Zaldetor.Model.Projects.PDRP;
using Zaldetor.Model.Projects;
using BrideNex.Commons.Client.CFT.GHG.Crop;
using Zaldetor.Model.CFT.Crops;
using BrideNex.Commons.Client.CFT.GHG.Shared;
using BrideNex.Commons.Client.Shared;
using BrideNex.Commons.Client.Shared.Misc;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BrideNex.Commons.Client.Units;
using Zaldetor.Model.CFT.Misc;
using MudBlazor;

namespace BrideNex.Program.Manager.Client.Pages.PDRP.GHG
{
    public class CropQuantification : ComponentBase
    {
        /// <summary>
        /// SVG path markup handed to the EDIT button as its StartIcon.
        /// </summary>
        private const string EditIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";

        [Parameter]
        public int Index { get; set; }

        [Parameter]
        public EventCallback<(CropGhg, bool)> OnActiveChange { get; set; }

        [Parameter]
        public bool IsEditable { get; set; }

        [Parameter]
        public bool UseDefaultBaseUri { get; set; }

        [Parameter]
        public EventCallback OnDrawerClose { get; set; }

        [Parameter]
        public EventCallback<CropGhg> OnDelete { get; set; }

        private async Task OnActiveCropChange(CropGhg cropGhg, bool isValidated)
        {
            // Stores the crop first, so the card re-renders with the drawer's values; the tuple
            // passed up carries the same crop and the drawer's validation flag.
            CropGhg = cropGhg;
            await OnActiveChange.InvokeAsync((CropGhg, isValidated));
        }

        /// <summary>
        /// Returns the parent's task, so the drawer waits for the deletion to finish. The local crop
        /// is replaced before the parent is told about the deletion.
        /// </summary>
        private async Task OnDeleteCrop(CropGhg cropGhg)
        {
            CropGhg = cropGhg;
            await OnDelete.InvokeAsync(CropGhg);

        }
        [Parameter]
        public ProjectDesignReviewPlan ProjectDesignReviewPlan { get; set; } = new ProjectDesignReviewPlan();
        [Parameter]
        public Zaldetor.Model.Projects.Project Project { get; set; } = new Project();

        [Parameter]
        public string YearOption { get; set; } = string.Empty;
        [Parameter]
        public string BackTitle { get; set; } = string.Empty;
        [Parameter]
        public CropGhg CropGhg { get; set; } = new CropGhg();
        [Parameter]
        public string BaseComponent { get; set; } = string.Empty;
        [Parameter]
        public List<GhgField> GhgSelectedField { get; set; } = new List<GhgField>();
        /// <summary>
        /// Assigned by the reference capture at the end of BuildRenderTree, so it is null until the
        /// first render has finished.
        /// </summary>
        private CropGhgDrawer CropViewEdit;
        /// <summary>
        /// Two-way bound to the drawer's Open parameter; OpenChanged writes it back when the drawer
        /// closes itself.
        /// </summary>
        private bool viewCropEdit;

        private void ToggleCropDrawer()
        {
            // A click that arrives before the drawer reference exists is ignored, and the open
            // flag stays unchanged.
            if (CropViewEdit == null)
                return;

            // Runs on every toggle, closing as well as opening. With BackTitle "Plan / GHG" and
            // Index 2 the title becomes "Plan / GHG / Crop Quantification 2".
            CropViewEdit.Prepare(CropGhg, BackTitle + $" / Crop Quantification {Index}", BaseComponent, CropGhg.Id, UseDefaultBaseUri);
            viewCropEdit = !viewCropEdit;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudGrid>(0);
            builder.AddAttribute(1, "Class", "pa-5");
            builder.AddAttribute(2, "Spacing", 1);
            builder.AddAttribute(3, "Justify", Justify.FlexStart);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(5);
                grid.AddAttribute(6, "md", 12);
                grid.AddAttribute(7, "lg", 12);
                grid.AddAttribute(8, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<GhgBaseCardComponent>(9);
                    item.AddAttribute(10, "Name", "Crop");
                    item.AddAttribute(11, "Status", CropGhg.Status);
                    // Only the field names reach the card; CropGhg.Fields must be non-null here.
                    item.AddAttribute(12, "Fields", CropGhg.Fields.Select(x => x.FieldName).ToList());
                    item.AddAttribute(13, "Index", Index);
                    // Sums total_CO2e over every emission entry in kilograms before converting to
                    // tonnes, with 2 as the second argument. For example, 1500 and 750 kg give
                    // 2250 kg, which is 2.25 tonnes. An empty list sums to 0.
                    item.AddAttribute(14, "NETCO2", WeightUnits.KgToTonne(CropGhg.CropResult.total_emissions.Sum(x => x.total_CO2e), 2));
                    item.AddAttribute(15, "ChildContent", (RenderFragment)(card =>
                    {
                        // Returning after the EDIT button means the VIEW button is never added in
                        // editable mode. Each branch keeps its own fixed sequence numbers, which
                        // Blazor's diffing relies on.
                        if (IsEditable)
                        {
                            card.OpenComponent<MudButton>(16);
                            card.AddAttribute(17, "zaldetor-id", $"crop_edit_{Index}_btn");
                            card.AddAttribute(18, "StartIcon", EditIcon);
                            card.AddAttribute(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleCropDrawer));
                            card.AddAttribute(20, "Variant", Variant.Filled);
                            card.AddAttribute(21, "Color", Color.Success);
                            card.AddAttribute(22, "ChildContent", (RenderFragment)(button => button.AddContent(23, "EDIT")));
                            card.CloseComponent();
                            return;
                        }

                        card.OpenComponent<LoadingButton>(24);
                        card.AddAttribute(25, "zaldetor-id", $"crop_view_{Index}_btn");
                        card.AddAttribute(26, "Variant", Variant.Filled);
                        card.AddAttribute(27, "Color", Color.Success);
                        card.AddAttribute(28, "Text", "VIEW");
                        card.AddAttribute(29, "LoadingText", "Opening...");
                        // The toggle is synchronous, so it is wrapped as a completed Task. This is
                        // a plain Func rather than an EventCallback on this component, so nothing
                        // else triggers a re-render; StateHasChanged sends the new Open value to
                        // the drawer.
                        card.AddAttribute(30, "OnClickFunc", new Func<Task>(() =>
                        {
                            ToggleCropDrawer();
                            StateHasChanged();
                            return Task.CompletedTask;
                        }));
                        card.CloseComponent();
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();

            builder.AddMarkupContent(31, "\r\n\r\n");

            builder.OpenComponent<CropGhgDrawer>(32);
            builder.AddAttribute(33, "OnDrawerClose", EventCallback.Factory.Create(this, OnDrawerClose));
            builder.AddAttribute(34, "YearOption", YearOption);
            builder.AddAttribute(35, "OnDelete", EventCallback.Factory.Create<CropGhg>(this, OnDeleteCrop));
            // The drawer is always in the tree; whether it is visible depends only on Open.
            builder.AddAttribute(36, "IsShow", true);
            builder.AddAttribute(37, "GhgSelectedField", GhgSelectedField);
            builder.AddAttribute(38, "IsEditable", IsEditable);
            builder.AddAttribute(39, "ProjectDesignReviewPlan", ProjectDesignReviewPlan);
            // Unpacks the drawer's (crop, validated) tuple into the two arguments.
            builder.AddAttribute(40, "OnChange", EventCallback.Factory.Create<(CropGhg, bool)>(this, async e => await OnActiveCropChange(e.Item1, e.Item2)));
            builder.AddAttribute(41, "Open", viewCropEdit);
            // Without this write-back, a drawer closed from inside would leave viewCropEdit true,
            // and the next toggle would set it to false instead of opening the drawer.
            builder.AddAttribute(42, "OpenChanged", EventCallback.Factory.Create<bool>(this, value => viewCropEdit = value));
            builder.AddComponentReferenceCapture(43, component => CropViewEdit = (CropGhgDrawer)component);
            builder.CloseComponent();
        }
    }
}
