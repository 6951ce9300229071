/*
 * Blazor base component with a PmRole parameter that stays empty until a parent sets it.
 */
using Microsoft.AspNetCore.Components;

namespace BrideNex.Program.Manager.Client.Shared;

public class PmAccessBaseComponent : ComponentBase
{
    [Parameter]
    public string PmRole { get; set; } = string.Empty;

    protected override void OnParametersSet()
    {
        base.OnParametersSet();
    }
}
