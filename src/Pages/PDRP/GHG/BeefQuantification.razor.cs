using Zaldetor.Model.CFT.Beefs;
using Zaldetor.Model.CFT.Misc;
using Zaldetor.Model.Projects;
using Zaldetor.Model.Projects.PDRP;
using BrideNex.Commons.Client.CFT.GHG.Shared;
using BrideNex.Commons.Client.Shared.Misc;
using BrideNex.Commons.Client.Units;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace BrideNex.Program.Manager.Client.Pages.PDRP.GHG
{
    public class BeefQuantification : ComponentBase
    {
        /// <summary>
        /// The index of the BeefDetail component used in the project design review plan quantification form.
        /// </summary>
        [Parameter]
        public int Index { get; set; }

        /// <summary>
        /// The project design review plan object.
        /// </summary>
        [Parameter]
        public ProjectDesignReviewPlan ProjectDesignReviewPlan { get; set; } = new ProjectDesignReviewPlan();

        /// <summary>
        /// The project object.
        /// </summary>
        [Parameter]
        public Project Project { get; set; } = new Project();

        /// <summary>
        /// Represents a Beef Ghg object used in the BeefQuantification class.
        /// </summary>
        [Parameter]
        public BeefGhg BeefGhg { get; set; } = new BeefGhg();

        /// <summary>
        /// Indicates whether the Beef Quantification is editable.
        /// </summary>
        [Parameter]
        public bool IsEditable { get; set; } = true;
        /// <summary>
        /// The EventCallback used to notify the parent component when the BeefGhg object has been changed.
        /// </summary>
        [Parameter] public EventCallback<(BeefGhg, bool)> OnActiveChange { get; set; }

        /// <summary>
        /// Represents a parameter that indicates the year option used in the BeefQuantification component.
        /// </summary>
        [Parameter]
        public string YearOption { get; set; } = string.Empty;

        /// <summary>
        /// Represents a back title to be displayed in the Beef Quantification page.
        /// </summary>
        [Parameter]
        public string BackTitle { get; set; } = string.Empty;

        /// <summary>
        /// The base component used in the PDRP GHG Beef Quantification page.
        /// </summary>
        [Parameter]
        public string BaseComponent { get; set; } = string.Empty;

        /// <summary>
        /// Indicates whether to use the default base URI.
        /// </summary>
        [Parameter]
        public bool UseDefaultBaseUri { get; set; }

        /// <summary>
        /// Represents a list of selected fields for GHG calculations.
        /// </summary>
        [Parameter]
        public List<GhgField> GhgSelectedField { get; set; } = new List<GhgField>();

        /// <summary>
        /// Represents a method to be called when a BeefGhg is deleted.
        /// </summary>
        [Parameter]
        public EventCallback<BeefGhg> OnDelete { get; set; }

        /// <summary>
        /// EventCallback function to handle the closing of the BeefGhgDrawer component.
        /// </summary>
        [Parameter]
        public EventCallback OnDrawerClose { get; set; }

        /// <summary>
        /// Sequence numbers are fixed literals, one per call site, so the renderer can diff each
        /// frame between renders; reusing or computing them breaks that matching.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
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
                    itemBuilder.AddAttribute(10, "Name", "Beef");
                    itemBuilder.AddAttribute(11, "Status", BeefGhg.Status);
                    itemBuilder.AddAttribute(12, "Fields", BeefGhg.Fields.Select(x => x.FieldName).ToList());
                    itemBuilder.AddAttribute(13, "Index", Index);
                    // Net emissions are the sum of every total_CO2e entry in kilograms, converted
                    // to tonnes; e.g. entries of 1250 and 750 kg give 2000 kg, shown as 2 tonnes.
                    // An empty total_emissions list sums to 0.
                    itemBuilder.AddAttribute(14, "NETCO2", WeightUnits.KgToTonne(BeefGhg.BeefResult.total_emissions.Sum(x => Convert.ToDouble(x.total_CO2e)), 2));
                    itemBuilder.AddAttribute(15, "ChildContent", (RenderFragment)(cardBuilder =>
                    {
                        // Editable cards get an EDIT button and read-only cards a VIEW button;
                        // both open the same drawer, which receives IsEditable separately.
                        if (IsEditable)
                        {
                            cardBuilder.OpenComponent<MudButton>(16);
                            cardBuilder.AddAttribute(17, "zaldetor-id", $"beef_edit_{Index}_btn");
                            cardBuilder.AddAttribute(18, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>");
                            cardBuilder.AddAttribute(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenBeefDrawer));
                            cardBuilder.AddAttribute(20, "Variant", Variant.Filled);
                            cardBuilder.AddAttribute(21, "Color", Color.Success);
                            cardBuilder.AddAttribute(22, "ChildContent", (RenderFragment)(buttonBuilder =>
                            {
                                buttonBuilder.AddContent(23, "EDIT");
                            }));
                            cardBuilder.CloseComponent();
                            // Returning here keeps the VIEW button from also being rendered on an
                            // editable card.
                            return;
                        }

                        cardBuilder.OpenComponent<LoadingButton>(24);
                        cardBuilder.AddAttribute(25, "zaldetor-id", $"beef_view_{Index}_btn");
                        cardBuilder.AddAttribute(26, "Variant", Variant.Filled);
                        cardBuilder.AddAttribute(27, "Color", Color.Success);
                        cardBuilder.AddAttribute(28, "Text", "VIEW");
                        cardBuilder.AddAttribute(29, "LoadingText", "Opening...");
                        // LoadingButton takes an async callback, but opening the drawer is
                        // synchronous, so an already completed task is returned.
                        cardBuilder.AddAttribute(30, "OnClickFunc", new Func<Task>(() =>
                        {
                            OpenBeefDrawer();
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
            builder.OpenComponent<BrideNex.Commons.Client.CFT.GHG.Beef.BeefGhgDrawer>(32);
            builder.AddAttribute(33, "OnDrawerClose", EventCallback.Factory.Create(this, OnDrawerClose));
            builder.AddAttribute(34, "OnDelete", EventCallback.Factory.Create<BeefGhg>(this, OnDeleteBeef));
            builder.AddAttribute(35, "YearOption", YearOption);
            // IsShow is always true; whether the drawer is visible is controlled only through Open
            // and viewBeefEdit.
            builder.AddAttribute(36, "IsShow", true);
            builder.AddAttribute(37, "GhgSelectedField", GhgSelectedField);
            builder.AddAttribute(38, "IsEditable", IsEditable);
            builder.AddAttribute(39, "ProjectDesignReviewPlan", ProjectDesignReviewPlan);
            // The drawer reports the edited calculation with its validation flag, and this
            // component keeps it before passing it to the parent.
            builder.AddAttribute(40, "OnChange", EventCallback.Factory.Create<(BeefGhg, bool)>(this, async e => await OnActiveBeefChange(e.Item1, e.Item2)));
            builder.AddAttribute(41, "Open", viewBeefEdit);
            // Keeps viewBeefEdit in step when the drawer closes itself, so the next toggle opens
            // it again instead of closing it.
            builder.AddAttribute(42, "OpenChanged", EventCallback.Factory.Create<bool>(this, value => viewBeefEdit = value));
            // The reference is only set after the drawer's first render, so BeefViewEdit is null
            // until then.
            builder.AddComponentReferenceCapture(43, value => BeefViewEdit = (BrideNex.Commons.Client.CFT.GHG.Beef.BeefGhgDrawer)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Prepares the Beef Ghg drawer and toggles its visibility.
        /// </summary>
        private void OpenBeefDrawer()
        {
            // Clicks that come before the drawer reference exists do nothing.
            if (BeefViewEdit != null)
            {
                // The drawer is prepared with the current calculation before it is toggled, so it
                // opens showing this card's data. With BackTitle "Plan" and Index 2 the title
                // becomes "Plan / Beef Quantification 2".
                BeefViewEdit.Prepare(BeefGhg, BackTitle + $" / Beef Quantification {Index}", BaseComponent, BeefGhg.Id, UseDefaultBaseUri);
                // This is a toggle, so a click while the drawer is open closes it.
                viewBeefEdit = !viewBeefEdit;
            }
        }

        /// <summary>
        /// This method is called when the Beef Ghg in the drawer has been changed in the Beef Quantification page.
        /// </summary>
        /// <param name="beefGhg">The changed Beef Ghg.</param>
        /// <param name="isValidated">Indicates whether the changed Beef Ghg is validated.</param>
        private async Task OnActiveBeefChange(BeefGhg beefGhg, bool isValidated)
        {
            // The card's status, fields and net emissions are then rendered from the changed
            // calculation, and the parent is passed this same instance.
            BeefGhg = beefGhg;
            await OnActiveChange.InvokeAsync((BeefGhg, isValidated));
        }

        /// <summary>
        /// This method is called when a Beef Ghg drawer is deleted in the Beef Quantification page.
        /// </summary>
        /// <param name="beefGhg">The Beef Ghg drawer to delete.</param>
        private async Task OnDeleteBeef(BeefGhg beefGhg)
        {
            // The calculation from the drawer is stored before the parent is told to delete it, so
            // the parent receives the drawer's instance.
            BeefGhg = beefGhg;
            await OnDelete.InvokeAsync(BeefGhg);
        }

        private BrideNex.Commons.Client.CFT.GHG.Beef.BeefGhgDrawer BeefViewEdit;
        private bool viewBeefEdit = false;
    }
}
