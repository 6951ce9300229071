/*
 * Shows the password-reset request page. It draws the shared login header image, then a reusable
 * LoginForgotPassword component with caption text and a fixed 270px width. The route carries no
 * Authorize attribute.
 */
using BrideNex.Commons.Client.Login;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace BrideNex.Program.Manager.Client.Pages.SignIn
{
    [Route("/forgot-password")]
    public class ForgotPassword : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudImage>(0);
            builder.AddAttribute(1, "Src", "_content/BrideNexCommonsClient/images/Login/ZALDETOR-Login2.jpg");
            builder.AddAttribute(2, "Alt", "ZALDETOR Login");
            builder.AddAttribute(3, "Elevation", 25);
            builder.AddAttribute(4, "Class", "login-img-logo");
            builder.CloseComponent();

            // Sequence 5 is skipped; sequence numbers only need to stay constant per call site,
            // not contiguous.
            builder.OpenComponent<LoginForgotPassword>(6);
            builder.AddAttribute(7, "AdditionalText", "to ZALDETOR Program Manager Portal");
            builder.AddAttribute(8, "AdditionalStyle", "width: 270px;");
            builder.CloseComponent();
        }
    }
}
