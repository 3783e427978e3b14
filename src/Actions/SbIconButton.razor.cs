/*
 * Renders one button element with the icon inside an aria-hidden span, rebuilding its class list
 * from Variant, Size, Color, Disabled and Class on every render. Clicks pass through HandleClick,
 * which drops them while Disabled, before OnClick runs. Unmatched attributes are added after the
 * component's own, so one sharing a name such as class or title replaces it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ValdeRa.VelneNix.Components.Actions;

/// <summary>
/// A square button that shows only an icon. Since it has no text, AriaLabel (or Title) names it
/// for assistive technology.
/// </summary>
public partial class SbIconButton : ComponentBase
{
    [Parameter]
    public RenderFragment? Icon { get; set; }

    [Parameter]
    public SbButtonVariant Variant { get; set; } = SbButtonVariant.Ghost;

    [Parameter]
    public SbSize Size { get; set; } = SbSize.Md;

    [Parameter]
    public SbColor Color { get; set; } = SbColor.Default;

    [Parameter]
    public bool Disabled { get; set; }

    [Parameter]
    public string? Title { get; set; }

    [Parameter]
    public string? AriaLabel { get; set; }

    [Parameter]
    public EventCallback<MouseEventArgs> OnClick { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// For example, Outline, Lg and Danger with no Class and not disabled give "sb-icon-button
    /// sb-icon-button--outline sb-icon-button--lg sb-icon-button--danger".
    /// </summary>
    private string CssClass
    {
        get
        {
            var classes = new List<string>
            {
                "sb-icon-button",
                $"sb-icon-button--{Variant.ToString().ToLowerInvariant()}",
                $"sb-icon-button--{Size.ToString().ToLowerInvariant()}"
            };

            // As with SbButton, the Default colour adds no colour class.
            if (Color != SbColor.Default)
                classes.Add($"sb-icon-button--{Color.ToString().ToLowerInvariant()}");

            if (Disabled)
                classes.Add("sb-icon-button--disabled");

            // A blank or whitespace Class is skipped so no empty entry joins the list.
            if (!string.IsNullOrWhiteSpace(Class))
                classes.Add(Class);

            return string.Join(" ", classes);
        }
    }

    private async Task HandleClick(MouseEventArgs args)
    {
        // A click is ignored while Disabled, on top of the disabled attribute.
        if (!Disabled)
            await OnClick.InvokeAsync(args);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", CssClass);
        builder.AddAttribute(3, "title", Title);
        // AriaLabel falls back to Title; with both null Blazor leaves the attribute out.
        builder.AddAttribute(4, "aria-label", AriaLabel ?? Title);
        // Blazor renders disabled for true and omits it for false.
        builder.AddAttribute(5, "disabled", Disabled);
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
        builder.AddMultipleAttributes(7, AdditionalAttributes);
        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "sb-icon-button__icon");
        builder.AddAttribute(10, "aria-hidden", "true");
        builder.AddContent(11, Icon);
        builder.CloseElement();
        builder.CloseElement();
    }
}
