/*
 * Renders a nav container around its child content, adding a collapsed modifier class and an
 * aria-label, and passes any unmatched attributes through.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValdeRa.VelneNix.Components.Navigation;

public class SbNavMenu : ComponentBase {
    [Parameter]
    public bool Collapsed { get; set; } = false;

    [Parameter]
    public EventCallback<bool> CollapsedChanged { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public string? Style { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenElement(0, "nav");
        builder.AddAttribute(1, "class", CssClass);
        builder.AddAttribute(2, "style", Style);
        builder.AddAttribute(3, "aria-label", AriaLabel);
        // Placed after class, style and aria-label, so matching keys among the captured attributes
        // replace them.
        builder.AddMultipleAttributes(4, AdditionalAttributes);
        builder.AddContent(5, ChildContent);
        builder.CloseElement();
    }

    private string? CssClass {
        get {
            // Gives "sb-nav-menu sb-nav-menu--collapsed" when collapsed; Class is added only if it
            // has non-space text.
            var classes = new List<string> { "sb-nav-menu" };

            if (Collapsed) classes.Add("sb-nav-menu--collapsed");

            if (!string.IsNullOrWhiteSpace(Class)) {
                classes.Add(Class);
            }

            return string.Join(" ", classes);
        }
    }

    [Parameter]
    public string AriaLabel { get; set; } = "Navigation";

    public async Task ToggleAsync() {
        Collapsed = !Collapsed;
        await CollapsedChanged.InvokeAsync(Collapsed);
    }
}
