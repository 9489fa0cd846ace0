/*
 * Renders the HTML page shell in code: a head with charset, viewport and base href, then the
 * HeadOutlet, and in the body the Routes component followed by the Blazor script. HeadOutlet and
 * Routes both run in interactive server mode, so page content and head changes are rendered over
 * the live server connection.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Junior.Operations.Components;

/// <summary>The HTML document; the routed pages run as interactive server components.</summary>
public sealed class App : ComponentBase
{
    /// <summary>
    /// Sequence numbers are fixed constants per source position, as render-tree diffing expects,
    /// and must not be computed at runtime.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<!DOCTYPE html>\n");
        builder.OpenElement(1, "html");
        builder.AddAttribute(2, "lang", "hu");
        builder.OpenElement(3, "head");
        builder.AddMarkupContent(4,
            "<meta charset=\"utf-8\" />\n" +
            "<meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\" />\n" +
            "<base href=\"/\" />\n");
        builder.OpenComponent<HeadOutlet>(5);
        builder.AddComponentRenderMode(RenderMode.InteractiveServer);
        builder.CloseComponent();
        builder.CloseElement();
        builder.OpenElement(6, "body");
        builder.OpenComponent<Routes>(7);
        builder.AddComponentRenderMode(RenderMode.InteractiveServer);
        builder.CloseComponent();
        // blazor.web.js starts the connection that the interactive server render modes above need.
        builder.AddMarkupContent(8, "<script src=\"_framework/blazor.web.js\"></script>");
        builder.CloseElement();
        builder.CloseElement();
    }
}
