/*
 * Gives the sign-in page a loading flag set by its parent and a way to reach the password-reset
 * page.
 */
using Microsoft.AspNetCore.Components;

namespace BrideNex.Commons.Client.Login;

/// <summary>
/// Base of the sign-in page.
/// </summary>
public class BaseLoginComponent : ComponentBase
{
    [Parameter]
    public bool IsLoading { get; set; }

    [Inject]
    protected NavigationManager NavigationManager { get; set; }

    protected void OnClickReset()
    {
        NavigationManager.NavigateTo("/forgot-password");
    }
}
