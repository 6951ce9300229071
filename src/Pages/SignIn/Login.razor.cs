/*
 * Builds the sign-in landing page by hand: a header image, then a form block with welcome text, a
 * sign-in button and a forgot-password link, followed by a support email link. The sign-in button
 * calls RedirectToLogin, which sends the browser to the authentication login route with the
 * current base-relative path as returnUrl. IsLoading, NavigationManager and OnClickReset come from
 * BaseLoginComponent. IsLoading drives the button's disabled state and spinner, NavigationManager
 * performs the navigation, and OnClickReset handles the reset link.
 */
using System;
using BrideNex.Commons.Client.Login;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using MudBlazor;

namespace BrideNex.Program.Manager.Client.Pages.SignIn
{
    [Route("/login")]
    public class Login : BaseLoginComponent
    {
        /// <summary>
        /// Raw SVG markup passed to MudIcon's Icon parameter, which MudBlazor renders as inline
        /// SVG; the currentColor fill makes the icon follow the surrounding text color.
        /// </summary>
        private const string ResetPasswordIcon =
            "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"24\" height=\"24\" viewBox=\"0 0 24 24\"><path fill=\"currentColor\" d=\"M13 3a9 9 0 0 0-9 9H1l4 4l4-4H6c0-3.86 3.14-7 7-7s7 3.14 7 7s-3.14 7-7 7c-1.9 0-3.62-.76-4.88-1.99L6.7 18.42A8.982 8.982 0 0 0 13 21a9 9 0 0 0 0-18zm2 8v-1c0-1.1-.9-2-2-2s-2 .9-2 2v1c-.55 0-1 .45-1 1v3c0 .55.45 1 1 1h4c.55 0 1-.45 1-1v-3c0-.55-.45-1-1-1zm-1 0h-2v-1c0-.55.45-1 1-1s1 .45 1 1v1z\" /></svg>";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudImage>(0);
            builder.AddAttribute(1, "Src", "_content/BrideNexCommonsClient/images/Login/ZALDETOR-Login2.jpg");
            builder.AddAttribute(2, "Alt", "ZALDETOR Login");
            builder.AddAttribute(3, "Elevation", 25);
            builder.AddAttribute(4, "Class", "login-img-logo");
            builder.CloseComponent();

            // Nesting: login-position wraps login-form, which holds the text block and the button
            // row; after login-form closes, login-position also takes the support email markup.
            // Each OpenElement below is matched by a CloseElement in that order.
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "login-position");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "login-form");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "login-text");
            builder.OpenComponent<MudText>(12);
            builder.AddAttribute(13, "Class", "login-text-welcome");
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(text => text.AddContent(15, "Welcome")));
            builder.CloseComponent();
            builder.OpenComponent<MudText>(17);
            builder.AddAttribute(18, "Class", "login-text-additional");
            builder.AddAttribute(19, "Style", "width: 270px;");
            builder.AddAttribute(20, "ChildContent", (RenderFragment)(text => text.AddContent(21, "to ZALDETOR Program Manager Portal")));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "login-buttons");

            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "login-button-sign-in");
            builder.OpenComponent<MudButton>(27);
            // The zaldetor-id attributes give the buttons and link stable hooks independent of
            // styling classes.
            builder.AddAttribute(28, "zaldetor-id", "sign_in_btn");
            // Passing this as the receiver makes Blazor re-render this component after
            // RedirectToLogin runs.
            builder.AddAttribute(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RedirectToLogin));
            builder.AddAttribute(30, "Variant", Variant.Filled);
            builder.AddAttribute(31, "Color", Color.Primary);
            // IsLoading is read at render time, so the disabled state and button content change
            // only on the render after the flag changes.
            builder.AddAttribute(32, "Disabled", IsLoading);
            builder.AddAttribute(33, "ChildContent", (RenderFragment)(button =>
            {
                // The early return keeps the branches exclusive: with IsLoading true the button
                // shows a small spinner plus "Signing In...", otherwise only "SIGN IN".
                if (IsLoading)
                {
                    button.OpenComponent<MudProgressCircular>(34);
                    button.AddAttribute(35, "Class", "mr-2");
                    button.AddAttribute(36, "Size", Size.Small);
                    button.AddAttribute(37, "Color", Color.Secondary);
                    button.AddAttribute(38, "Indeterminate", true);
                    button.CloseComponent();
                    button.OpenComponent<MudText>(40);
                    button.AddAttribute(41, "Style", "width: auto;");
                    button.AddAttribute(42, "ChildContent", (RenderFragment)(text => text.AddContent(43, "Signing In...")));
                    button.CloseComponent();
                    return;
                }

                button.OpenComponent<MudText>(44);
                button.AddAttribute(45, "ChildContent", (RenderFragment)(text => text.AddContent(46, "SIGN IN")));
                button.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "zaldetor-id", "forgot_password_btn");
            builder.AddAttribute(50, "class", "login-reset-password");
            // A lowercase onclick on a plain div attaches a DOM event handler; the lambda ignores
            // the mouse arguments and calls the inherited OnClickReset.
            builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action<MouseEventArgs>(_ => OnClickReset())));
            builder.OpenComponent<MudIcon>(52);
            builder.AddAttribute(53, "Icon", ResetPasswordIcon);
            builder.CloseComponent();
            builder.OpenComponent<MudText>(55);
            builder.AddAttribute(56, "ChildContent", (RenderFragment)(text => text.AddContent(57, "Forgot password?")));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // Static HTML is added as a single markup frame, which the renderer treats as one unit
            // and does not diff inside.
            builder.AddMarkupContent(59, "<div class=\"login-email\"><a zaldetor-id=\"support_email_btn\" href=\"mailto:support@helpdesk.example\">support@helpdesk.example</a></div>");
            builder.CloseElement();
        }

        /// <summary>
        /// Example: at the base URI plus "programs/5", ToBaseRelativePath returns "programs/5",
        /// giving "authentication/login?returnUrl=programs/5". NavigateToLogin from the WebAssembly
        /// authentication package then navigates to that path.
        /// </summary>
        private void RedirectToLogin()
        {
            NavigationManager.NavigateToLogin(
                "authentication/login?returnUrl=" +
                NavigationManager.ToBaseRelativePath(NavigationManager.Uri)
            );
        }
    }
}
