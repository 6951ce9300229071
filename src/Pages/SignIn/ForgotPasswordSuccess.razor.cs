/*
 * Confirmation page for the forgot-password-success route. It repeats the login header image and
 * then renders the shared LoginForgotPasswordSuccess component.
 */
using BrideNex.Commons.Client.Login;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace BrideNex.Program.Manager.Client.Pages.SignIn
{
    [Route("/forgot-password-success")]
    public class ForgotPasswordSuccess : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudImage>(0);
            builder.AddAttribute(1, "Src", "_content/BrideNexCommonsClient/images/Login/ZALDETOR-Login2.jpg");
            builder.AddAttribute(2, "Alt", "ZALDETOR Login");
            builder.AddAttribute(3, "Elevation", 25);
            builder.AddAttribute(4, "Class", "login-img-logo");
            builder.CloseComponent();

            // No attributes are set, so the component runs on its own parameter defaults.
            builder.OpenComponent<LoginForgotPasswordSuccess>(6);
            builder.CloseComponent();
        }
    }
}
