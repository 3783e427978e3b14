/*
 * Provides two collapsible containers for property editing: a panel with a title, optional header
 * actions and a body, and sections that expand and collapse inside it. The panel's collapsed state
 * comes from the Collapsed parameter and goes back out through CollapsedChanged, so a parent can
 * bind it. A section keeps its own expanded state, seeded once from DefaultExpanded. Both remove
 * their body from the render tree when closed rather than hiding it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ValdeRa.VelneNix.Components.Builder;

/// <summary>
/// Inspector panel for properties editing in builders.
/// </summary>
public class SbInspectorPanel : ComponentBase
{
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public RenderFragment? Sections { get; set; }
    [Parameter] public RenderFragment? HeaderActions { get; set; }
    [Parameter] public string Title { get; set; } = "Properties";
    [Parameter] public bool Collapsible { get; set; } = true;
    [Parameter] public bool Collapsed { get; set; }
    [Parameter] public EventCallback<bool> CollapsedChanged { get; set; }
    [Parameter] public string? Class { get; set; }
    
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", $"sb-inspector-panel {(Collapsed ? "sb-inspector-panel--collapsed" : "")} {Class}");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "sb-inspector-panel__header");
        builder.OpenElement(4, "h3");
        builder.AddAttribute(5, "class", "sb-inspector-panel__title");
        builder.AddContent(6, Title);
        builder.CloseElement();
        // Without Collapsible no toggle is rendered, but a Collapsed value passed in still hides
        // the body.
        if (Collapsible)
        {
            builder.OpenElement(7, "button");
            builder.AddAttribute(8, "type", "button");
            builder.AddAttribute(9, "class", "sb-inspector-panel__toggle");
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleCollapse));
            builder.AddContent(11, Collapsed ? "▶" : "▼");
            builder.CloseElement();
        }
        if (HeaderActions != null)
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "sb-inspector-panel__header-actions");
            builder.AddContent(14, HeaderActions);
            builder.CloseElement();
        }
        builder.CloseElement();
        // The body is removed rather than hidden, so components inside it are disposed on collapse
        // and start fresh when reopened.
        if (!Collapsed)
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "sb-inspector-panel__body");
            // Sections takes precedence, and ChildContent renders only when Sections is null.
            if (Sections != null)
            {
                builder.AddContent(17, Sections);
            }
            else
            {
                builder.AddContent(18, ChildContent);
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }
    
    private async Task ToggleCollapse()
    {
        // The flip takes effect locally and re-renders at once. A parent that binds Collapsed
        // stores the new value, while one that passes a fixed value resets it on its next render.
        Collapsed = !Collapsed;
        await CollapsedChanged.InvokeAsync(Collapsed);
    }
}

/// <summary>
/// Inspector section with expand/collapse.
/// </summary>
public class SbInspectorSection : ComponentBase
{
    /// <summary>
    /// This state is local: it is seeded from DefaultExpanded in OnInitialized and after that
    /// changed only by clicks.
    /// </summary>
    private bool _isExpanded;
    
    [Parameter] public string Title { get; set; } = "";
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public RenderFragment? Badge { get; set; }
    [Parameter] public bool DefaultExpanded { get; set; } = true;
    [Parameter] public string? Class { get; set; }
    
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", $"sb-inspector-section {(_isExpanded ? "sb-inspector-section--expanded" : "")} {Class}");
        // The whole header row is one button, so clicking the title or the badge also toggles the
        // section.
        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "type", "button");
        builder.AddAttribute(4, "class", "sb-inspector-section__header");
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleExpand));
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "sb-inspector-section__chevron");
        builder.AddContent(8, _isExpanded ? "▼" : "▶");
        builder.CloseElement();
        builder.AddMarkupContent(9, "\n        ");
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "sb-inspector-section__title");
        builder.AddContent(12, Title);
        builder.CloseElement();
        if (Badge != null)
        {
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "sb-inspector-section__badge");
            builder.AddContent(15, Badge);
            builder.CloseElement();
        }
        builder.CloseElement();
        if (_isExpanded)
        {
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "sb-inspector-section__content");
            builder.AddContent(18, ChildContent);
            builder.CloseElement();
        }
        builder.CloseElement();
    }
    
    protected override void OnInitialized()
    {
        // OnInitialized runs once, so a later change to DefaultExpanded does not affect a section
        // that already exists.
        _isExpanded = DefaultExpanded;
    }
    
    private void ToggleExpand()
    {
        // No callback is raised; the automatic re-render after the event handler shows or removes
        // the content.
        _isExpanded = !_isExpanded;
    }
}
