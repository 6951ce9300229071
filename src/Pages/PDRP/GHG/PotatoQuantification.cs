/*
 * Renders one potato GHG entry as a summary card inside a grid, followed by a drawer that shows
 * the entry's details. The card's button calls TogglePotatoViewEdit. That method loads the current
 * PotatoGhg into the captured drawer instance and flips the viewPotatoEdit flag, and the flag is
 * bound two-way to the drawer's Open parameter. Changes and deletions raised by the drawer first
 * replace the local PotatoGhg. They are then forwarded unchanged to the parent through
 * OnActiveChange or OnDelete.
 */
namespace BrideNex.Program.Manager.Client.Pages.PDRP.GHG
{
    using Zaldetor.Model.CFT.Misc;
    using Zaldetor.Model.CFT.Potatos;
    using Zaldetor.Model.Projects;
    using Zaldetor.Model.Projects.PDRP;
    using BrideNex.Commons.Client.CFT.GHG.Potato;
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

    public class PotatoQuantification: ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals so the diffing stays stable between renders, and
            // each number is used by only one call site.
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
                    itemBuilder.AddAttribute(10, "Name", "Potato");
                    itemBuilder.AddAttribute(11, "Status", PotatoGhg.Status);
                    itemBuilder.AddAttribute(12, "Fields", PotatoGhg.Fields.Select(x => x.FieldName).ToList());
                    itemBuilder.AddAttribute(13, "Index", Index);
                    // Sums total_CO2e over every emission entry before conversion, so an empty
                    // list gives 0.
                    itemBuilder.AddAttribute(14, "NETCO2", WeightUnits.KgToTonne(PotatoGhg.PotatoResult.total_emissions.Sum(x => x.total_CO2e), 2));
                    itemBuilder.AddAttribute(15, "ChildContent", (RenderFragment)(cardBuilder =>
                    {
                        // Only one button is emitted: the editable branch returns early, so the
                        // LoadingButton below is skipped.
                        if (IsEditable)
                        {
                            cardBuilder.OpenComponent<MudButton>(16);
                            cardBuilder.AddAttribute(17, "zaldetor-id", $"potato_edit_{Index}_btn");
                            cardBuilder.AddAttribute(18, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>");
                            cardBuilder.AddAttribute(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, TogglePotatoViewEdit));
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
                        cardBuilder.AddAttribute(25, "zaldetor-id", $"potato_view_{Index}_btn");
                        cardBuilder.AddAttribute(26, "Variant", Variant.Filled);
                        cardBuilder.AddAttribute(27, "Color", Color.Success);
                        cardBuilder.AddAttribute(28, "Text", "VIEW");
                        cardBuilder.AddAttribute(29, "LoadingText", "Opening...");
                        // OnClickFunc is a plain Func<Task> rather than an EventCallback, so no
                        // automatic re-render follows the click. StateHasChanged is called so the
                        // drawer's Open value updates.
                        cardBuilder.AddAttribute(30, "OnClickFunc", new Func<Task>(() =>
                        {
                            TogglePotatoViewEdit();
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
            builder.AddMarkupContent(31, "\r\n\r\n");
            // The drawer is always rendered, and its visibility comes only from the Open binding,
            // not from IsShow.
            builder.OpenComponent<PotatoGhgDrawer>(32);
            builder.AddAttribute(33, "OnDrawerClose", EventCallback.Factory.Create(this, OnDrawerClose));
            builder.AddAttribute(34, "YearOption", YearOption);
            builder.AddAttribute(35, "OnDelete", EventCallback.Factory.Create<PotatoGhg>(this, OnDeletePotato));
            builder.AddAttribute(36, "IsShow", true);
            builder.AddAttribute(37, "GhgSelectedField", GhgSelectedField);
            builder.AddAttribute(38, "IsEditable", IsEditable);
            builder.AddAttribute(39, "ProjectDesignReviewPlan", ProjectDesignReviewPlan);
            // Unpacks the (PotatoGhg, bool) tuple raised by the drawer into the two arguments of
            // OnActivePotatoChange.
            builder.AddAttribute(40, "OnChange", EventCallback.Factory.Create<(PotatoGhg, bool)>(this, new Func<(PotatoGhg, bool), Task>(e => OnActivePotatoChange(e.Item1, e.Item2))));
            builder.AddAttribute(41, "Open", viewPotatoEdit);
            // Writes the drawer's own open or close back into the flag, so a drawer closed from
            // inside reopens on the next toggle instead of needing two clicks.
            builder.AddAttribute(42, "OpenChanged", EventCallback.Factory.Create<bool>(this, new Action<bool>(value => viewPotatoEdit = value)));
            // Replaces the placeholder instance with the rendered drawer, so later Prepare calls
            // act on the drawer actually on screen.
            builder.AddComponentReferenceCapture(43, value => PotatoViewEdit = (PotatoGhgDrawer)value);
            builder.CloseComponent();
        }

        private void TogglePotatoViewEdit()
        {
            // Must run before the flag flips so the drawer gets the current entry. The title
            // appends to BackTitle, e.g. BackTitle "Plans" with Index 2 gives "Plans / Potato
            // Quantification 2".
            PotatoViewEdit.Prepare(PotatoGhg, string.Concat(BackTitle, $" / Potato Quantification {Index}"), BaseComponent, PotatoGhg.Id, UseDefaultBaseUri);
            // Toggles rather than sets, so calling it while the drawer is open closes it, after
            // Prepare has run again.
            viewPotatoEdit = !viewPotatoEdit;
        }

        [Parameter] public int Index { get; set; }
        [Parameter] public EventCallback OnDrawerClose { get; set; }
        [Parameter] public EventCallback<(PotatoGhg, bool)> OnActiveChange { get; set; }

        [Parameter] public bool UseDefaultBaseUri { get; set; }
        [Parameter] public EventCallback<PotatoGhg> OnDelete { get; set; }

        /// <summary>
        /// The local parameter is overwritten so the card shows the new data at once. A later
        /// parent render that passes its own PotatoGhg replaces it again.
        /// </summary>
        private async Task OnActivePotatoChange(PotatoGhg potatoGhg, bool isValidated)
        {
            PotatoGhg = potatoGhg;
            await OnActiveChange.InvokeAsync((PotatoGhg, isValidated));
        }

        /// <summary>
        /// Same pattern as OnActivePotatoChange: keep the drawer's version locally, then let the
        /// parent decide how to remove it.
        /// </summary>
        private async Task OnDeletePotato(PotatoGhg potatoGhg)
        {
            PotatoGhg = potatoGhg;
            await OnDelete.InvokeAsync(PotatoGhg);
        }

        /// <summary>
        /// The parameters default to empty objects so the first render and Prepare do not meet null
        /// when the parent omits them.
        /// </summary>
        [Parameter] public ProjectDesignReviewPlan ProjectDesignReviewPlan { get; set; } = new ProjectDesignReviewPlan();


        [Parameter] public string YearOption { get; set; } = string.Empty;

        [Parameter] public string BackTitle { get; set; } = string.Empty;

        [Parameter] public Project Project { get; set; } = new Project();
        [Parameter] public PotatoGhg PotatoGhg { get; set; } = new PotatoGhg();
        [Parameter] public string BaseComponent { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to true, so without this parameter the card shows the EDIT button and the
        /// drawer opens in edit mode.
        /// </summary>
        [Parameter] public bool IsEditable { get; set; } = true;
        /// <summary>
        /// Starts false, so the drawer is closed until the first button click.
        /// </summary>
        private bool viewPotatoEdit;
        [Parameter] public List<GhgField> GhgSelectedField { get; set; } = new List<GhgField>();
        private PotatoGhgDrawer PotatoViewEdit = new PotatoGhgDrawer();
    }
}
