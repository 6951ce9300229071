/*
 * Renders one dairy emissions entry as a summary card and hosts the drawer that edits or views it.
 * BuildRenderTree draws the card with an EDIT or a VIEW button, depending on IsEditable, and
 * always renders a DairyGhgDrawer beneath it. Both buttons call OpenDrawer, which loads the
 * current DairyGhg into the captured drawer instance and flips the flag bound to the drawer's Open
 * parameter. Changes and deletes raised by the drawer first overwrite DairyGhg, so the card
 * redraws from the new data, and are then forwarded to the parent.
 */
using Zaldetor.Model.CFT.Dairys;
using Zaldetor.Model.CFT.Misc;
using Zaldetor.Model.Projects;
using Zaldetor.Model.Projects.PDRP;
using BrideNex.Commons.Client.CFT.GHG.Dairy;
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
    public class DairyQuantification : ComponentBase
    {
        /// <summary>
        /// Position of this entry, shown on the card and used in the button ids and the drawer's
        /// breadcrumb title.
        /// </summary>
        [Parameter]
        public int Index { get; set; }

        /// <summary>
        /// A delegate that invoke the active dairy.
        /// </summary>
        [Parameter]
        public EventCallback<(DairyGhg dairyGhg, bool isValidate)> OnActiveChange { get; set; }

        /// <summary>
        /// Flag to use the default base URI.
        /// </summary>
        [Parameter]
        public bool UseDefaultBaseUri { get; set; }

        /// <summary>
        /// A delegate to invoke the drawer close.
        /// </summary>
        [Parameter]
        public EventCallback OnDrawerClose { get; set; }

        /// <summary>
        /// A delegate to invoke the delete action of this dairy.
        /// </summary>
        [Parameter]
        public EventCallback<DairyGhg> OnDelete { get; set; }

        /// <summary>
        /// Stores the drawer's updated dairy before invoking OnActiveChange, so the parent receives
        /// the same instance this card now renders. The validation flag from the drawer is passed
        /// through unchanged.
        /// </summary>
        private async Task OnActiveDairyChange(DairyGhg dairyGhg, bool isValidated)
        {
            DairyGhg = dairyGhg;
            await OnActiveChange.InvokeAsync((DairyGhg, isValidated));
        }

        /// <summary>
        /// The drawer awaits the parent's handler through this task, and exceptions from it are
        /// returned to the drawer's callback.
        /// </summary>
        private async Task OnDeleteDairy(DairyGhg dairyGhg)
        {
            // The drawer's dairy replaces DairyGhg before the parent's delete handler runs, so the
            // parent receives the instance the drawer was working on.
            DairyGhg = dairyGhg;
            await this.OnDelete.InvokeAsync(DairyGhg);
        }

        /// <summary>
        /// Property to store the project design review plan
        /// </summary>
        [Parameter]
        public ProjectDesignReviewPlan ProjectDesignReviewPlan { get; set; } = new ProjectDesignReviewPlan();

        /// <summary>
        /// Property to store the current project
        /// </summary>
        [Parameter]
        public Project Project { get; set; } = new Project();

        /// <summary>
        /// Property to store the selected component
        /// </summary>
        [Parameter]
        public string BaseComponent { get; set; } = string.Empty;

        /// <summary>
        /// Property to store the dairy ghg
        /// </summary>
        [Parameter]
        public DairyGhg DairyGhg { get; set; } = new DairyGhg();

        /// <summary>
        /// Property to store the editable option
        /// </summary>
        [Parameter]
        public bool IsEditable { get; set; } = true;

        /// <summary>
        /// Property to store the selected year
        /// </summary>
        [Parameter]
        public string YearOption { get; set; } = string.Empty;

        /// <summary>
        /// Property to store the value for back title
        /// </summary>
        [Parameter]
        public string BackTitle { get; set; } = string.Empty;

        /// <summary>
        /// Property to store the selected field
        /// </summary>
        [Parameter]
        public List<GhgField> GhgSelectedField { get; set; } = new List<GhgField>();

        /// <summary>
        /// Starts as a standalone instance so OpenDrawer has an object to call even before the
        /// first render. The reference capture in BuildRenderTree then replaces it with the drawer
        /// that is actually rendered.
        /// </summary>
        private DairyGhgDrawer DairyViewEdit = new DairyGhgDrawer();
        /// <summary>
        /// Backs the drawer's Open parameter. The drawer writes back to it through OpenChanged, so
        /// a close made inside the drawer keeps this flag in step and the next toggle opens the
        /// drawer again.
        /// </summary>
        private bool viewDairyEdit = false;

        private void OpenDrawer()
        {
            // The breadcrumb title appends this entry's index to BackTitle; for example, BackTitle
            // "Farm A" with Index 3 gives "Farm A / Dairy Quantification 3". Prepare must run
            // before the toggle below, so the drawer holds this dairy when it opens.
            DairyViewEdit.Prepare(DairyGhg, string.Concat(BackTitle, $" / Dairy Quantification {Index}"), BaseComponent, DairyGhg.Id, UseDefaultBaseUri);
            viewDairyEdit = !viewDairyEdit;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals so Blazor's diff can match each rendered element
            // across renders. The two buttons use separate ranges, 16–23 and 24–30, so switching
            // IsEditable replaces one button with the other.
            builder.OpenComponent<MudGrid>(0);
            builder.AddAttribute(1, "Class", "pa-5");
            builder.AddAttribute(2, "Spacing", 1);
            builder.AddAttribute(3, "Justify", Justify.FlexStart);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(gridBuilder =>
            {
                gridBuilder.OpenComponent<MudItem>(5);
                gridBuilder.AddAttribute(6, "md", 12);
                gridBuilder.AddAttribute(7, "lg", 12);
                gridBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    itemBuilder.OpenComponent<GhgBaseCardComponent>(9);
                    itemBuilder.AddAttribute(10, "Name", "Dairy");
                    itemBuilder.AddAttribute(11, "Status", DairyGhg.Status);
                    itemBuilder.AddAttribute(12, "Fields", DairyGhg.Fields.Select(x => x.FieldName).ToList());
                    itemBuilder.AddAttribute(13, "Index", Index);
                    itemBuilder.AddAttribute(14, "NETCO2", WeightUnits.KgToTonne(DairyGhg.DairyResult.total_emissions.Sum(x => Convert.ToDouble(x.total_CO2e)), 2));
                    itemBuilder.AddAttribute(15, "ChildContent", (RenderFragment)(cardBuilder =>
                    {
                        // Only one button is rendered: the return ends this fragment once the EDIT
                        // button is closed.
                        if (IsEditable)
                        {
                            cardBuilder.OpenComponent<MudButton>(16);
                            cardBuilder.AddAttribute(17, "zaldetor-id", $"dairy_edit_{Index}_btn");
                            // The SVG path markup is passed to the button unchanged as its start
                            // icon.
                            cardBuilder.AddAttribute(18, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>");
                            // Because the handler is wrapped in an EventCallback bound to this
                            // component, the component re-renders after the click, which passes
                            // the new Open value to the drawer.
                            cardBuilder.AddAttribute(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenDrawer));
                            cardBuilder.AddAttribute(20, "Variant", Variant.Filled);
                            cardBuilder.AddAttribute(21, "Color", Color.Success);
                            cardBuilder.AddAttribute(22, "ChildContent", (RenderFragment)(buttonBuilder =>
                            {
                                buttonBuilder.AddContent(23, "EDIT");
                            }));
                            cardBuilder.CloseComponent();
                            return;
                        }

                        cardBuilder.OpenComponent<LoadingButton>(24);
                        cardBuilder.AddAttribute(25, "zaldetor-id", $"dairy_view_{Index}_btn");
                        cardBuilder.AddAttribute(26, "Variant", Variant.Filled);
                        cardBuilder.AddAttribute(27, "Color", Color.Success);
                        cardBuilder.AddAttribute(28, "Text", "VIEW");
                        cardBuilder.AddAttribute(29, "LoadingText", "Opening...");
                        // A plain Func is not an EventCallback, so this component is not
                        // re-rendered automatically after it runs. StateHasChanged is needed for
                        // the toggled Open value to reach the drawer.
                        cardBuilder.AddAttribute(30, "OnClickFunc", new Func<Task>(() =>
                        {
                            OpenDrawer();
                            StateHasChanged();
                            return Task.CompletedTask;
                        }));
                        cardBuilder.CloseComponent();
                    }));
                    itemBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            // Whitespace markup between the grid and the drawer.
            builder.AddMarkupContent(31, "\r\n\r\n");
            builder.OpenComponent<DairyGhgDrawer>(32);
            builder.AddAttribute(33, "OnDrawerClose", EventCallback.Factory.Create(this, OnDrawerClose));
            builder.AddAttribute(34, "YearOption", YearOption);
            builder.AddAttribute(35, "OnDelete", EventCallback.Factory.Create<DairyGhg>(this, OnDeleteDairy));
            // IsShow is always true here, and whether the drawer is visible is controlled only
            // through Open.
            builder.AddAttribute(36, "IsShow", true);
            builder.AddAttribute(37, "GhgSelectedField", GhgSelectedField);
            builder.AddAttribute(38, "IsEditable", IsEditable);
            builder.AddAttribute(39, "ProjectDesignReviewPlan", ProjectDesignReviewPlan);
            // The drawer's tuple is unpacked into OnActiveDairyChange, which updates the card and
            // then notifies the parent.
            builder.AddAttribute(40, "OnChange", EventCallback.Factory.Create<(DairyGhg, bool)>(this, e => OnActiveDairyChange(e.Item1, e.Item2)));
            builder.AddAttribute(41, "Open", viewDairyEdit);
            // Together with Open, this gives the drawer two-way binding to viewDairyEdit.
            builder.AddAttribute(42, "OpenChanged", EventCallback.Factory.Create<bool>(this, value => viewDairyEdit = value));
            // Runs when the drawer is rendered and replaces the placeholder, so later calls to
            // Prepare reach the live drawer.
            builder.AddComponentReferenceCapture(43, value => DairyViewEdit = (DairyGhgDrawer)value);
            builder.CloseComponent();
        }
    }
}
