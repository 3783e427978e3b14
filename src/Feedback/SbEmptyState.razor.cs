/*
 * Renders a placeholder block for a view with nothing to show: an icon, a heading, a description,
 * free content and actions. Each part is emitted only when it has something to display, and the
 * parts always appear in that order.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValdeRa.VelneNix.Components.Feedback;

public class SbEmptyState : ComponentBase
{
    [Parameter]
    public string Title { get; set; } = "No items found";

    [Parameter]
    public string? Description { get; set; }

    [Parameter]
    public RenderFragment? Icon { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public RenderFragment? Actions { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public string IconText { get; set; } = "📭";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // A null Class leaves a trailing space in the attribute, which has no effect.
        builder.AddAttribute(1, "class", "sb-empty-state " + Class);

        // An Icon fragment wins over IconText. With no Icon, a null or empty IconText means no
        // icon is rendered at all.
        if (Icon != null)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "sb-empty-state__icon");
            builder.AddContent(4, Icon);
            builder.CloseElement();
        }
        else if (!string.IsNullOrEmpty(IconText))
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "sb-empty-state__icon");
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "sb-empty-state__icon-text");
            builder.AddContent(9, IconText);
            builder.CloseElement();
            builder.CloseElement();
        }

        // Title has a default value, so the heading shows unless the caller passes an empty or
        // null title.
        if (!string.IsNullOrEmpty(Title))
        {
            builder.OpenElement(10, "h3");
            builder.AddAttribute(11, "class", "sb-empty-state__title");
            builder.AddContent(12, Title);
            builder.CloseElement();
        }

        if (!string.IsNullOrEmpty(Description))
        {
            builder.OpenElement(13, "p");
            builder.AddAttribute(14, "class", "sb-empty-state__description");
            builder.AddContent(15, Description);
            builder.CloseElement();
        }

        if (ChildContent != null)
        {
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "sb-empty-state__content");
            builder.AddContent(18, ChildContent);
            builder.CloseElement();
        }

        if (Actions != null)
        {
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "sb-empty-state__actions");
            builder.AddContent(21, Actions);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
