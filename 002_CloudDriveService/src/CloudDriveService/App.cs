/*
 * Builds the component tree at the app's root: CascadingAuthenticationState around
 * CascadingBlazoredModal around a Router. Every page can therefore receive both the authentication
 * state and the modal service. The Router looks for routable components in Program's assembly. A
 * match renders through RouteView in MainLayout, and an unknown address shows a short message in
 * the same layout.
 */
using Blazored.Modal;
using CloudDriveService.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace CloudDriveService
{
    /// <summary>
    /// The app root: the authentication state and the modal service cascade over a router whose
    /// pages render in MainLayout.
    /// </summary>
    public class App : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingAuthenticationState>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(auth =>
            {
                // This provides the IModalService that pages such as SystemStatus take as their
                // cascading modal parameter.
                auth.OpenComponent<CascadingBlazoredModal>(2);
                auth.AddAttribute(3, "ChildContent", (RenderFragment)(modals =>
                {
                    modals.OpenComponent<Router>(4);
                    modals.AddAttribute(5, "AppAssembly", typeof(Program).Assembly);
                    modals.AddAttribute(6, "Found", (RenderFragment<Microsoft.AspNetCore.Components.RouteData>)(routeData => found =>
                    {
                        found.OpenComponent<RouteView>(7);
                        found.AddAttribute(8, "RouteData", routeData);
                        // Pages that set no layout of their own render inside MainLayout.
                        found.AddAttribute(9, "DefaultLayout", typeof(MainLayout));
                        found.CloseComponent();
                    }));
                    modals.AddAttribute(10, "NotFound", (RenderFragment)(notFound =>
                    {
                        notFound.OpenComponent<LayoutView>(11);
                        notFound.AddAttribute(12, "Layout", typeof(MainLayout));
                        // AddMarkupContent inserts the string as HTML, not as escaped text.
                        notFound.AddAttribute(13, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(14, "<p>Sorry, there's nothing at this address.</p>")));
                        notFound.CloseComponent();
                    }));
                    modals.CloseComponent();
                }));
                auth.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
