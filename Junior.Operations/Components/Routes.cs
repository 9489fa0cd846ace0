/*
 * Builds the router in code. It scans this assembly for routable pages and renders a matched route
 * through AuthorizeRouteView, using MainLayout when the page names no layout, so each page's
 * authorization attributes are checked before it renders.
 */
using Junior.Operations.Components.Layout;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using RouteData = Microsoft.AspNetCore.Components.RouteData;
using Router = Microsoft.AspNetCore.Components.Routing.Router;

namespace Junior.Operations.Components;

/// <summary>Routes to the pages of this assembly, each behind its [Authorize] policy.</summary>
public sealed class Routes : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Router>(0);
        builder.AddComponentParameter(1, "AppAssembly", typeof(Routes).Assembly);
        // Found takes a RenderFragment<RouteData>: the outer lambda receives the matched route and
        // returns the fragment that renders it.
        builder.AddComponentParameter(2, "Found", (RenderFragment<RouteData>)(routeData => found =>
        {
            found.OpenComponent<AuthorizeRouteView>(3);
            found.AddComponentParameter(4, "RouteData", routeData);
            found.AddComponentParameter(5, "DefaultLayout", typeof(MainLayout));
            found.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
