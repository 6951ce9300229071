/*
 * Renders one other-livestock GHG entry as a card inside a MudBlazor grid, with a drawer component
 * beside it for viewing or editing that entry. Rendering flows from BuildRenderTree through
 * BuildGridItem and BuildCard to BuildCardActions, each handing the next as a ChildContent
 * fragment. The card's button calls ToggleLivestockDrawer, which prepares the drawer through the
 * captured reference and then flips the open flag. The drawer's change and delete events come back
 * through private handlers that store the reported entry and pass it on to the parent's callbacks.
 */
using Zaldetor.Model.CFT.OtherLivestock;
using Zaldetor.Model.Projects;
using Zaldetor.Model.Projects.PDRP;
using BrideNex.Commons.Client.CFT.GHG.Livestock;
using BrideNex.Commons.Client.CFT.GHG.Shared;
using BrideNex.Commons.Client.Shared.Misc;
using BrideNex.Commons.Client.Units;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BrideNex.Program.Manager.Client.Pages.PDRP.GHG
{
    public class LivestockQuantification : ComponentBase
    {
        /// <summary>
        /// Open state of the drawer, bound both ways through Open and OpenChanged and flipped by
        /// ToggleLivestockDrawer.
        /// </summary>
        bool viewOtherLivestockEdit;
        [Parameter]
        public int Index { get; set; }

        [Parameter]
        public EventCallback<(OtherLivestockGhg, bool)> OnActiveChange { get; set; }

        [Parameter]
        public bool UseDefaultBaseUri { get; set; }

        [Parameter]
        public EventCallback OnDrawerClose { get; set; }

        [Parameter]
        public EventCallback<OtherLivestockGhg> OnDelete { get; set; }

        /// <summary>
        /// Wired to the drawer's OnChange. It stores the entry the drawer reports before forwarding
        /// it and the validation flag to the parent as a tuple.
        /// </summary>
        private async Task OnActiveOtherLivestockChange(OtherLivestockGhg livestockGhg, bool isValidated)
        {
            OtherLivestockGhg = livestockGhg;
            await OnActiveChange.InvokeAsync((OtherLivestockGhg, isValidated));
        }

        [Parameter]
        public ProjectDesignReviewPlan ProjectDesignReviewPlan { get; set; } = new();

        [Parameter]
        public Project Project { get; set; } = new();

        [Parameter]
        public string BaseComponent { get; set; } = string.Empty;

        [Parameter]
        public OtherLivestockGhg OtherLivestockGhg { get; set; } = new();

        [Parameter]
        public bool IsEditable { get; set; } = true;

        [Parameter]
        public string YearOption { get; set; } = string.Empty;

        [Parameter]
        public List<Zaldetor.Model.CFT.Misc.GhgField> GhgSelectedField { get; set; } = new();

        /// <summary>
        /// After the first render, the reference capture in BuildRenderTree replaces this initial
        /// instance with the rendered drawer. ToggleLivestockDrawer calls Prepare on whatever
        /// instance is held here.
        /// </summary>
        private Commons.Client.CFT.GHG.Livestock.LivestockGhgDrawer OtherLivestockViewEdit = new ();

        /// <summary>
        /// Wired to the drawer's OnDelete. It stores the deleted entry and then passes it to the
        /// parent.
        /// </summary>
        private async Task OnDeleteLivestock(OtherLivestockGhg livestockGhg)
        {
            OtherLivestockGhg = livestockGhg;
            await OnDelete.InvokeAsync(OtherLivestockGhg);
        }

        /// <summary>
        /// Sequence numbers run from 0 to 41 across this method and the fragment builders. Each
        /// call site keeps a fixed number so the renderer can diff reliably, so do not reuse or
        /// renumber them.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudGrid>(0);
            builder.AddAttribute(1, "Class", "pa-5");
            builder.AddAttribute(2, "Spacing", 1);
            builder.AddAttribute(3, "Justify", Justify.FlexStart);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)BuildGridItem);
            builder.CloseComponent();

            builder.AddMarkupContent(29, "\r\n\r\n");

            // The drawer is always in the tree with IsShow true. Only the Open attribute decides
            // whether it is visible.
            builder.OpenComponent<LivestockGhgDrawer>(30);
            builder.AddAttribute(31, "OnDrawerClose", EventCallback.Factory.Create(this, OnDrawerClose));
            builder.AddAttribute(32, "OnDelete", EventCallback.Factory.Create<OtherLivestockGhg>(this, OnDeleteLivestock));
            builder.AddAttribute(41, "YearOption", YearOption);
            builder.AddAttribute(33, "IsShow", true);
            builder.AddAttribute(34, "GhgSelectedField", GhgSelectedField);
            builder.AddAttribute(35, "IsEditable", IsEditable);
            builder.AddAttribute(36, "ProjectDesignReviewPlan", ProjectDesignReviewPlan);
            // Unpacks the tuple the drawer raises into the two arguments the handler expects.
            builder.AddAttribute(37, "OnChange", EventCallback.Factory.Create<(OtherLivestockGhg, bool)>(this,
                async e => await OnActiveOtherLivestockChange(e.Item1, e.Item2)));
            builder.AddAttribute(38, "Open", viewOtherLivestockEdit);
            // Writes back a close made inside the drawer, so the next toggle opens it again
            // instead of closing it.
            builder.AddAttribute(39, "OpenChanged", EventCallback.Factory.Create<bool>(this, value => viewOtherLivestockEdit = value));
            builder.AddComponentReferenceCapture(40, value => OtherLivestockViewEdit = (LivestockGhgDrawer)value);
            builder.CloseComponent();
        }

        private void BuildGridItem(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudItem>(5);
            builder.AddAttribute(6, "md", 12);
            builder.AddAttribute(7, "lg", 12);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)BuildCard);
            builder.CloseComponent();
        }

        private void BuildCard(RenderTreeBuilder builder)
        {
            // Only the field names reach the card, in the order the entry lists them.
            var fieldNames = OtherLivestockGhg.Fields.Select(x => x.FieldName).ToList();
            // Adds total_CO2e over every total_emissions entry as doubles, then passes the sum and
            // 2 to KgToTonne. For example, values 12.5 and 7.5 sum to 20.0, and an empty list sums
            // to 0.
            var netCo2 = WeightUnits.KgToTonne(
                OtherLivestockGhg.OtherLivestockResult.total_emissions.Sum(x => Convert.ToDouble(x.total_CO2e)), 2);

            builder.OpenComponent<GhgBaseCardComponent>(9);
            builder.AddAttribute(10, "Name", "OtherLivestock");
            builder.AddAttribute(11, "Status", OtherLivestockGhg.Status);
            builder.AddAttribute(12, "Fields", fieldNames);
            builder.AddAttribute(13, "Index", Index);
            builder.AddAttribute(14, "NETCO2", netCo2);
            builder.AddAttribute(15, "ChildContent", (RenderFragment)BuildCardActions);
            builder.CloseComponent();
        }

        private void BuildCardActions(RenderTreeBuilder builder)
        {
            // Exactly one action button is rendered. Editable entries get EDIT, and the early
            // return keeps VIEW from also being added.
            if (IsEditable)
            {
                builder.OpenComponent<MudButton>(16);
                builder.AddAttribute(17, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>");
                // An EventCallback bound to this component re-renders it after the click, so no
                // explicit StateHasChanged is needed here.
                builder.AddAttribute(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleLivestockDrawer));
                builder.AddAttribute(19, "Variant", Variant.Filled);
                builder.AddAttribute(20, "Color", Color.Success);
                builder.AddAttribute(21, "ChildContent", (RenderFragment)(content => content.AddContent(22, "EDIT")));
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<LoadingButton>(23);
            builder.AddAttribute(24, "Variant", Variant.Filled);
            builder.AddAttribute(25, "Color", Color.Success);
            builder.AddAttribute(26, "Text", "VIEW");
            builder.AddAttribute(27, "LoadingText", "Opening...");
            // OnClickFunc is a plain delegate rather than an EventCallback, so this component is
            // not re-rendered automatically. The explicit StateHasChanged pushes the new Open
            // value to the drawer.
            builder.AddAttribute(28, "OnClickFunc", new Func<Task>(() =>
            {
                ToggleLivestockDrawer();
                StateHasChanged();
                return Task.CompletedTask;
            }));
            builder.CloseComponent();
        }

        private void ToggleLivestockDrawer()
        {
            // Prepare runs before the flag flips, so the drawer already has the entry, base
            // component, id and URI flag when Open turns true. It also runs when the toggle closes
            // the drawer.
            OtherLivestockViewEdit.Prepare(OtherLivestockGhg, BaseComponent, OtherLivestockGhg.Id, UseDefaultBaseUri);
            viewOtherLivestockEdit = !viewOtherLivestockEdit;
        }
    }
}
