/*
 * Renders a row of action buttons and separators from the Actions list, placed by a position class
 * and optional pixel offsets. A click on an enabled button runs the action's own OnClick first. It
 * then reports the same action through OnAction, so a parent can handle every action in one place.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ValdeRa.VelneNix.Components.Builder;

/// <summary>
/// Inline toolbar for quick actions in builders.
/// </summary>
public class SbInlineToolbar : ComponentBase
{
    [Parameter] public List<SbToolbarAction> Actions { get; set; } = new();
    [Parameter] public bool Visible { get; set; } = true;
    [Parameter] public SbToolbarPosition Position { get; set; } = SbToolbarPosition.Top;
    [Parameter] public double? X { get; set; }
    [Parameter] public double? Y { get; set; }
    [Parameter] public EventCallback<SbToolbarAction> OnAction { get; set; }
    [Parameter] public string? Class { get; set; }
    
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // Visible only toggles a modifier class, and the element is rendered either way. Position
        // adds its lowercased name as a class; for example, Float gives "float".
        builder.AddAttribute(1, "class", $"sb-inline-toolbar {(Visible ? "sb-inline-toolbar--visible" : "")} {Position.ToString().ToLower()} {Class}");
        builder.AddAttribute(2, "style", GetPositionStyle());
        foreach (var action in Actions)
        {
            // A separator renders only a divider, and its other action fields are not read.
            if (action.IsSeparator)
            {
                builder.AddMarkupContent(3, "<div class=\"sb-inline-toolbar__separator\"></div>");
            }
            else
            {
                builder.OpenElement(4, "button");
                builder.AddAttribute(5, "type", "button");
                builder.AddAttribute(6, "class", $"sb-inline-toolbar__btn {(action.IsActive ? "sb-inline-toolbar__btn--active" : "")} {(action.IsDanger ? "sb-inline-toolbar__btn--danger" : "")}");
                builder.AddAttribute(7, "title", action.Tooltip);
                builder.AddAttribute(8, "disabled", action.Disabled);
                // The foreach variable is scoped to each iteration, so each button's lambda
                // captures and reports its own action.
                builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnActionClick(action)));
                // Icon takes precedence over IconText; when both are set, IconText is ignored.
                if (action.Icon != null)
                {
                    builder.AddContent(10, action.Icon);
                }
                else if (!string.IsNullOrEmpty(action.IconText))
                {
                    builder.OpenElement(11, "span");
                    builder.AddAttribute(12, "class", "sb-inline-toolbar__icon");
                    builder.AddContent(13, action.IconText);
                    builder.CloseElement();
                }
                if (!string.IsNullOrEmpty(action.Label))
                {
                    builder.OpenElement(14, "span");
                    builder.AddAttribute(15, "class", "sb-inline-toolbar__label");
                    builder.AddContent(16, action.Label);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
        }
        builder.CloseElement();
    }
    
    private string GetPositionStyle()
    {
        var styles = new List<string>();
        
        if (X.HasValue)
        {
            // Invariant formatting keeps a dot as the decimal separator in every culture; for
            // example, X = 12.5 gives "left: 12.5px" rather than "left: 12,5px".
            styles.Add(FormattableString.Invariant($"left: {X}px"));
        }
        if (Y.HasValue)
        {
            styles.Add(FormattableString.Invariant($"top: {Y}px"));
        }
        
        // For example, X = 10 and Y = 20 give "left: 10px; top: 20px"; with neither set the style
        // is empty.
        return string.Join("; ", styles);
    }
    
    private async Task OnActionClick(SbToolbarAction action)
    {
        // This check works alongside the disabled attribute, so a click that arrives while
        // Disabled is set does nothing.
        if (action.Disabled) return;
        
        action.OnClick?.Invoke();
        await OnAction.InvokeAsync(action);
    }
}

/// <summary>
/// Toolbar position.
/// </summary>
public enum SbToolbarPosition
{
    Top,
    Bottom,
    Left,
    Right,
    Float
}
