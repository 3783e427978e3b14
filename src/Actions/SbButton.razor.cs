/*
 * Renders one clickable control that becomes an anchor when Href is non-empty and a button element
 * otherwise, with the same CSS classes, inner content and click handling in both. CssClass and
 * IsDisabled are worked out from the parameters on each render. RenderContent lays out the
 * spinner, icons and label, and HandleClick decides whether OnClick runs. Loading counts as
 * disabled for styling and clicks, but the anchor's aria-disabled, tabindex and default-prevention
 * follow Disabled alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ValdeRa.VelneNix.Components.Actions;

public partial class SbButton : ComponentBase
{
    #region Parameters

    [Parameter]
    public SbButtonVariant Variant { get; set; } = SbButtonVariant.Filled;

    [Parameter]
    public SbSize Size { get; set; } = SbSize.Md;

    [Parameter]
    public SbColor Color { get; set; } = SbColor.Primary;

    [Parameter]
    public bool Disabled { get; set; }

    [Parameter]
    public bool Loading { get; set; }

    [Parameter]
    public bool FullWidth { get; set; }

    [Parameter]
    public string? Href { get; set; }

    [Parameter]
    public string? Type { get; set; } = "button";

    [Parameter]
    public string? Target { get; set; }

    [Parameter]
    public RenderFragment? StartIcon { get; set; }

    [Parameter]
    public RenderFragment? EndIcon { get; set; }

    [Parameter]
    public EventCallback<MouseEventArgs> OnClick { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public string? Style { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    #endregion

    #region Privates

    /// <summary>
    /// Loading blocks clicks just as Disabled does, so OnClick does not run while the control is
    /// marked as loading.
    /// </summary>
    private bool IsDisabled => Disabled || Loading;

    /// <summary>
    /// Builds the class list in a fixed order: base, variant, size, the optional modifiers, then
    /// the caller's Class last. With the defaults and nothing else set it gives "sb-button
    /// sb-button--filled sb-button--md sb-button--primary". Setting Loading adds both
    /// "sb-button--disabled" and "sb-button--loading".
    /// </summary>
    private string CssClass
    {
        get
        {
            var classes = new List<string>
            {
                "sb-button",
                $"sb-button--{Variant.ToString().ToLowerInvariant()}",
                $"sb-button--{Size.ToString().ToLowerInvariant()}"
            };

            // The Default color adds no color modifier.
            if (Color != SbColor.Default)
                classes.Add($"sb-button--{Color.ToString().ToLowerInvariant()}");

            if (IsDisabled)
                classes.Add("sb-button--disabled");

            if (Loading)
                classes.Add("sb-button--loading");

            if (FullWidth)
                classes.Add("sb-button--full-width");

            if (!string.IsNullOrWhiteSpace(Class))
                classes.Add(Class);

            return string.Join(" ", classes);
        }
    }

    /// <summary>
    /// Children appear in the order spinner, start icon, content, end icon, and each is emitted
    /// only when present. A loading control with no icons or content therefore renders only the
    /// spinner.
    /// </summary>
    private RenderFragment RenderContent => builder =>
    {
        if (Loading)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "sb-button__spinner");
            builder.CloseElement();
        }

        if (StartIcon is not null)
        {
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "sb-button__icon sb-button__icon--start");
            builder.AddContent(4, StartIcon);
            builder.CloseElement();
        }

        if (ChildContent is not null)
        {
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "sb-button__content");
            builder.AddContent(7, ChildContent);
            builder.CloseElement();
        }

        if (EndIcon is not null)
        {
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "sb-button__icon sb-button__icon--end");
            builder.AddContent(10, EndIcon);
            builder.CloseElement();
        }
    };

    /// <summary>
    /// Runs for both the anchor and the button. The check is repeated here because an anchor has no
    /// native disabled state.
    /// </summary>
    private async Task HandleClick(MouseEventArgs args)
    {
        if (!IsDisabled)
            await OnClick.InvokeAsync(args);
    }

    #endregion

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A null or empty Href both give a button element.
        if (!string.IsNullOrEmpty(Href))
        {
            // The anchor and button branches use separate sequence ranges, so the renderer treats
            // a switch between them as replacing the element.
            builder.OpenElement(0, "a");
            builder.AddAttribute(1, "href", Href);
            builder.AddAttribute(2, "target", Target);
            // Null attribute values are left out of the markup, so rel appears only for "_blank"
            // targets and aria-disabled only when Disabled is set.
            builder.AddAttribute(3, "rel", Target == "_blank" ? "noopener noreferrer" : null);
            builder.AddAttribute(4, "class", CssClass);
            builder.AddAttribute(5, "style", Style);
            builder.AddAttribute(6, "aria-disabled", Disabled ? "true" : null);
            // A value of -1 takes a disabled link out of the keyboard tab order.
            builder.AddAttribute(7, "tabindex", Disabled ? -1 : 0);
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
            // Cancels the browser's navigation only when Disabled is set.
            builder.AddEventPreventDefaultAttribute(9, "onclick", Disabled);
            // These are added after the component's own attributes, so a caller attribute with the
            // same name replaces the value set above.
            builder.AddMultipleAttributes(10, AdditionalAttributes);
            builder.AddContent(11, RenderContent);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(12, "button");
            // Type defaults to "button", which keeps the element from submitting an enclosing form
            // as HTML's default "submit" would.
            builder.AddAttribute(13, "type", Type);
            builder.AddAttribute(14, "class", CssClass);
            builder.AddAttribute(15, "style", Style);
            // A false value omits the disabled attribute entirely.
            builder.AddAttribute(16, "disabled", IsDisabled);
            builder.AddAttribute(17, "aria-busy", Loading ? "true" : null);
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
            builder.AddMultipleAttributes(19, AdditionalAttributes);
            builder.AddContent(20, RenderContent);
            builder.CloseElement();
        }
    }
}
