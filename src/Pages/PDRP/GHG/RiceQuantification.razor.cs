/*
 * Shows one rice greenhouse-gas entry as a grid card with its status, field names, index and net
 * CO2e in tonnes, and pairs that card with a RiceGhgDrawer for the same entry. The card's EDIT or
 * VIEW button calls Prepare on the drawer instance captured by reference, then flips viewRiceEdit.
 * That flag is two-way bound to the drawer's Open state. Changes and deletes raised by the drawer
 * are first stored in RiceGhg and then passed up through OnActiveChange and OnDelete.
 */
using Zaldetor.Model.CFT.Misc;
using Zaldetor.Model.CFT.Rices;
using Zaldetor.Model.Projects;
using Zaldetor.Model.Projects.PDRP;
using BrideNex.Commons.Client.CFT.GHG.Rice;
using BrideNex.Commons.Client.CFT.GHG.Shared;
using BrideNex.Commons.Client.Shared.Misc;
using BrideNex.Commons.Client.Units;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace BrideNex.Program.Manager.Client.Pages.PDRP.GHG;

public class RiceQuantification : ComponentBase
{
    #region Parameters

    [Parameter]
    public int Index { get; set; }

    [Parameter]
    public ProjectDesignReviewPlan ProjectDesignReviewPlan { get; set; } = new();

    [Parameter]
    public Project Project { get; set; } = new();

    [Parameter]
    public EventCallback OnDrawerClose { get; set; }

    [Parameter]
    public EventCallback<(RiceGhg riceGhg, bool isValidated)> OnActiveChange { get; set; }

    [Parameter]
    public bool UseDefaultBaseUri { get; set; }

    [Parameter]
    public string YearOption { get; set; } = string.Empty;

    [Parameter]
    public string BackTitle { get; set; } = string.Empty;

    [Parameter]
    public RiceGhg RiceGhg { get; set; } = new();

    [Parameter]
    public EventCallback<RiceGhg> OnDelete { get; set; }

    [Parameter]
    public string BaseComponent { get; set; } = string.Empty;

    [Parameter]
    public bool IsEditable { get; set; } = true;

    [Parameter]
    public List<GhgField> GhgSelectedField { get; set; } = new();

    #endregion Parameters

    /// <summary>
    /// Assigning RiceGhg first means this card's next render shows the drawer's updated status,
    /// fields and emissions total, not the stale parameter value.
    /// </summary>
    private async Task OnActiveRiceChange(RiceGhg riceGhg, bool isValidated)
    {
        RiceGhg = riceGhg;
        await OnActiveChange.InvokeAsync((RiceGhg, isValidated));
    }

    /// <summary>
    /// The entry is stored locally before OnDelete is raised, so the parent receives the same
    /// instance this card now holds.
    /// </summary>
    private async Task OnDeleteRice(RiceGhg riceGhg)
    {
        RiceGhg = riceGhg;
        await OnDelete.InvokeAsync(RiceGhg);
    }

    /// <summary>
    /// The breadcrumb title joins BackTitle and the index: BackTitle "Plan" with Index 2 gives
    /// "Plan / Rice Quantification 2". The flag is toggled rather than set, so a call while the
    /// drawer is open closes it.
    /// </summary>
    private void OpenRiceDrawer()
    {
        RiceViewEdit.Prepare(RiceGhg, string.Concat(BackTitle, $" / Rice Quantification {Index}"), BaseComponent, RiceGhg.Id, UseDefaultBaseUri);
        viewRiceEdit = !viewRiceEdit;
    }

    /// <summary>
    /// After the first render, the reference capture in BuildRenderTree replaces this placeholder
    /// instance with the drawer that is actually rendered.
    /// </summary>
    private RiceGhgDrawer RiceViewEdit = new();
    /// <summary>
    /// When the drawer closes itself, its OpenChanged callback writes its state back to this flag,
    /// so the next toggle opens the drawer again.
    /// </summary>
    private bool viewRiceEdit;

    /// <summary>
    /// The sequence numbers are fixed literals so Blazor's diffing can match frames between
    /// renders. They must stay constant per call site and increase in source order.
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
                itemBuilder.AddAttribute(10, "Name", "Rice");
                itemBuilder.AddAttribute(11, "Status", RiceGhg.Status);
                itemBuilder.AddAttribute(12, "Fields", RiceGhg.Fields.Select(x => x.FieldName).ToList());
                itemBuilder.AddAttribute(13, "Index", Index);
                // Adds total_CO2e across all total_emissions entries, then passes the kilogram sum
                // and 2 to KgToTonne. For example, 1500 and 250 kg sum to 1750 kg, which is 1.75
                // t. An empty list sums to 0.
                itemBuilder.AddAttribute(14, "NETCO2", WeightUnits.KgToTonne(RiceGhg.RiceResult.total_emissions.Sum(x => x.total_CO2e), 2));
                itemBuilder.AddAttribute(15, "ChildContent", (RenderFragment)(cardBuilder =>
                {
                    // The early return keeps an editable card from also getting the read-only VIEW
                    // button.
                    if (IsEditable)
                    {
                        cardBuilder.OpenComponent<MudButton>(16);
                        cardBuilder.AddAttribute(17, "zaldetor-id", $"rice_edit_{Index}_btn");
                        cardBuilder.AddAttribute(18, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>");
                        cardBuilder.AddAttribute(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenRiceDrawer));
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
                    cardBuilder.AddAttribute(25, "zaldetor-id", $"rice_view_{Index}_btn");
                    cardBuilder.AddAttribute(26, "Variant", Variant.Filled);
                    cardBuilder.AddAttribute(27, "Color", Color.Success);
                    cardBuilder.AddAttribute(28, "Text", "VIEW");
                    cardBuilder.AddAttribute(29, "LoadingText", "Opening...");
                    // LoadingButton receives a plain Func<Task> rather than an EventCallback, so
                    // no automatic re-render of this component follows. StateHasChanged is needed
                    // to push the new Open value to the drawer.
                    cardBuilder.AddAttribute(30, "OnClickFunc", new Func<Task>(() =>
                    {
                        OpenRiceDrawer();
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
        builder.OpenComponent<RiceGhgDrawer>(32);
        builder.AddAttribute(33, "OnDrawerClose", EventCallback.Factory.Create(this, OnDrawerClose));
        builder.AddAttribute(34, "YearOption", YearOption);
        builder.AddAttribute(35, "OnDelete", EventCallback.Factory.Create<RiceGhg>(this, OnDeleteRice));
        // IsShow is passed as a constant true, and the Open binding is what varies the drawer's
        // visibility.
        builder.AddAttribute(36, "IsShow", true);
        builder.AddAttribute(37, "GhgSelectedField", GhgSelectedField);
        builder.AddAttribute(38, "IsEditable", IsEditable);
        builder.AddAttribute(39, "ProjectDesignReviewPlan", ProjectDesignReviewPlan);
        // The drawer reports a tuple, which is unpacked into the entry and its validation flag
        // before forwarding.
        builder.AddAttribute(40, "OnChange", EventCallback.Factory.Create<(RiceGhg, bool)>(this, async e => await OnActiveRiceChange(e.Item1, e.Item2)));
        builder.AddAttribute(41, "Open", viewRiceEdit);
        builder.AddAttribute(42, "OpenChanged", EventCallback.Factory.Create<bool>(this, value => viewRiceEdit = value));
        builder.AddComponentReferenceCapture(43, value => RiceViewEdit = (RiceGhgDrawer)value);
        builder.CloseComponent();
    }

    #region Dependency Inject

    [Inject]
    private NavigationManager NavigationManager { get; set; } = null!;

    #endregion Dependency Inject
}
