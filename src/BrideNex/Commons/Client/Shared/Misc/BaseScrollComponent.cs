using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace BrideNex.Commons.Client.Shared.Misc;

/// <summary>
/// Base of the document layouts: navigation back to the project list.
/// </summary>
public class BaseScrollComponent : ComponentBase
{
    [Inject]
    protected NavigationManager NavigationManager { get; set; }

    [Inject]
    protected IJSRuntime JsRuntime { get; set; }

    /// <summary>
    /// The project list, with the project's drawer open.
    /// </summary>
    protected void OnGoProjectPage(string projectOwnerId, string projectId)
    {
        NavigationManager.NavigateTo($"/{projectId}/{projectOwnerId}");
    }
}
