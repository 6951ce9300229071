/*
 * Renders a profile page for the cascaded ProgramManager. On first initialization it sets the page
 * title through an injected page-state service. It then builds a MudBlazor grid by hand: a bold
 * heading with the profile's name, and a narrower column that hands the same profile object to a
 * UserProfileInteractable component. The Authorize attribute limits the route to authenticated
 * users.
 */
using Zaldetor.Model.Users;
using BrideNex.Commons.Client.Service;
using BrideNex.Commons.Client.Shared.Users;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace BrideNex.Program.Manager.Client.Pages
{
    [Route("/myProfile")]
    [Authorize]
    public class MyProfile : ComponentBase
    {
        [Inject]
        private PageStateService PageStateService { get; set; }

        /// <summary>
        /// Starts as an empty ProgramManager, so rendering has an object before any cascaded value
        /// is applied; a matching cascading value from an ancestor replaces it.
        /// </summary>
        [CascadingParameter]
        public ProgramManager UserProfile { get; set; } = new ProgramManager();

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // OnInitialized runs once per component instance, so later parameter changes do not
            // reset the title.
            PageStateService.PageTitleChanged($"My Profile");
        }

        /// <summary>
        /// Sequence numbers are fixed literals that let the renderer match frames between renders;
        /// keep each one constant and unique within its builder when editing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudGrid>(0);
            builder.AddAttribute(1, "Spacing", 4);
            builder.AddAttribute(2, "Justify", Justify.FlexStart);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(4);
                // lg 12 spans the full width of MudGrid's twelve-column layout on large screens,
                // which puts the name on its own row.
                grid.AddAttribute(5, "lg", 12);
                grid.AddAttribute(6, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudText>(7);
                    item.AddAttribute(8, "Typo", Typo.h5);
                    item.AddAttribute(9, "Class", "mt-1");
                    item.AddAttribute(10, "ChildContent", (RenderFragment)(text =>
                    {
                        text.OpenElement(11, "b");
                        // The null-conditional lookup renders empty content instead of throwing if
                        // the cascaded value is null.
                        text.AddContent(12, UserProfile?.Name);
                        text.CloseElement();
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(14);
                // lg 4 gives the profile component a third of the row width on large screens.
                grid.AddAttribute(15, "lg", 4);
                grid.AddAttribute(16, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<UserProfileInteractable>(17);
                    item.AddAttribute(18, "User", UserProfile);
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
