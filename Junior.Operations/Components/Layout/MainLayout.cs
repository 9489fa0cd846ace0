/*
 * Wraps each routed page's Body in a main element with the container py-3 classes; Routes passes
 * it as the default layout.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Junior.Operations.Components.Layout;

/// <summary>Renders the page.</summary>
public sealed class MainLayout : LayoutComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "main");
        builder.AddAttribute(1, "class", "container py-3");
        builder.AddContent(2, Body);
        builder.CloseElement();
    }
}
