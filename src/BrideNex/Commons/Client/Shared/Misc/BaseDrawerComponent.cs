using Microsoft.AspNetCore.Components;

namespace BrideNex.Commons.Client.Shared.Misc;

/// <summary>
/// Base of the side drawers: the title of their back bar.
/// </summary>
public class BaseDrawerComponent : ComponentBase
{
    [Parameter]
    public EventCallback OnCloseDrawerEvent { get; set; }

    protected string BackTitle { get; set; } = string.Empty;
}
