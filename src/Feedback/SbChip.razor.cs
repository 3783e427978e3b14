/*
 * Renders a chip as a button when OnClick has a handler and as a plain span otherwise. Both forms
 * share the inner markup from RenderChipContent and the class list from CssClass. The inner markup
 * holds an optional start icon, the label and, when OnRemove has a handler, a remove button.
 * Clicks on a disabled chip are blocked both by the button's disabled attribute and by the guard
 * in HandleClick. The remove button relies only on the guard in HandleRemove.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ValdeRa.VelneNix.Components.Feedback;

public class SbChip : ComponentBase
{
    [Parameter]
    public SbChipVariant Variant { get; set; }

    [Parameter]
    public SbSize Size { get; set; } = SbSize.Md;

    [Parameter]
    public SbColor Color { get; set; } = SbColor.Default;

    [Parameter]
    public bool Disabled { get; set; }

    [Parameter]
    public RenderFragment? StartIcon { get; set; }

    [Parameter]
    public EventCallback<MouseEventArgs> OnClick { get; set; }

    [Parameter]
    public EventCallback OnRemove { get; set; }

    [Parameter]
    public RenderFragment ChildContent { get; set; } = default!;

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public string? Style { get; set; }

    /// <summary>
    /// Collects every attribute the caller sets that matches no parameter. It is splatted after
    /// class and style, so under Blazor's last-one-wins rule a captured class or style replaces the
    /// computed one.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Uses the same test as the branch in BuildRenderTree, so the clickable class appears exactly
    /// when a button is rendered.
    /// </summary>
    private bool IsClickable => OnClick.HasDelegate;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (OnClick.HasDelegate)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", CssClass);
            builder.AddAttribute(3, "style", Style);
            // Blazor omits a boolean attribute whose value is false, so disabled appears only when
            // Disabled is true.
            builder.AddAttribute(4, "disabled", Disabled);
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
            builder.AddMultipleAttributes(6, AdditionalAttributes);
            builder.AddContent(7, RenderChipContent);
            builder.CloseElement();
            // Returning here keeps the span branch from also rendering.
            return;
        }

        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", CssClass);
        builder.AddAttribute(10, "style", Style);
        builder.AddMultipleAttributes(11, AdditionalAttributes);
        builder.AddContent(12, RenderChipContent);
        builder.CloseElement();
    }

    private string CssClass
    {
        get
        {
            // Example: Size Sm, Color Primary, a click handler and no Class give "sb-chip
            // sb-chip--<variant> sb-chip--sm sb-chip--primary sb-chip--clickable". SbColor.Default
            // adds no color modifier.
            var classes = new List<string> { "sb-chip" };
            classes.Add($"sb-chip--{Variant.ToString().ToLowerInvariant()}");
            classes.Add($"sb-chip--{Size.ToString().ToLowerInvariant()}");
            if (Color != SbColor.Default)
            {
                classes.Add($"sb-chip--{Color.ToString().ToLowerInvariant()}");
            }
            if (IsClickable)
            {
                classes.Add("sb-chip--clickable");
            }
            if (Disabled)
            {
                classes.Add("sb-chip--disabled");
            }
            if (!string.IsNullOrWhiteSpace(Class))
            {
                classes.Add(Class);
            }
            return string.Join(" ", classes);
        }
    }

    /// <summary>
    /// A new fragment is built on each access. Its sequence numbers form their own region, so
    /// restarting at 0 does not clash with the outer numbers.
    /// </summary>
    private RenderFragment RenderChipContent => builder =>
    {
        if (StartIcon != null)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "sb-chip__icon");
            builder.AddContent(2, StartIcon);
            builder.CloseElement();
        }

        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "sb-chip__label");
        builder.AddContent(5, ChildContent);
        builder.CloseElement();

        if (OnRemove.HasDelegate)
        {
            builder.OpenElement(6, "button");
            builder.AddAttribute(7, "type", "button");
            builder.AddAttribute(8, "class", "sb-chip__remove");
            builder.AddAttribute(9, "aria-label", "Remove");
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleRemove));
            // Stops the click from bubbling up to the chip's own onclick, so removing the chip
            // does not also count as clicking it.
            builder.AddEventStopPropagationAttribute(11, "onclick", true);
            builder.OpenComponent<ValdeRa.VelneNix.Components.Common.SbIcon>(12);
            builder.AddAttribute(13, "Name", "x");
            builder.AddAttribute(14, "Size", SbSize.Sm);
            builder.CloseComponent();
            builder.CloseElement();
        }
    };

    private async Task HandleClick(MouseEventArgs args)
    {
        if (!Disabled)
        {
            await OnClick.InvokeAsync(args);
        }
    }

    private async Task HandleRemove(MouseEventArgs args)
    {
        // The remove button carries no disabled attribute, so this check alone blocks removal on a
        // disabled chip.
        if (!Disabled)
        {
            await OnRemove.InvokeAsync();
        }
    }
}
