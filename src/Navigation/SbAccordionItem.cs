/*
 * Renders one collapsible section: a header button with optional icon, title, subtitle and
 * chevron, and a content region that is hidden while collapsed. Inside an SbAccordion the open
 * state lives in the accordion's set, and this item copies it into _isExpanded when its parameters
 * are set or after a toggle. Without a parent the item keeps the flag itself. The header and
 * content are tied together through aria-controls and a generated id.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ValdeRa.VelneNix.Components.Common;

namespace ValdeRa.VelneNix.Components.Navigation;

public class SbAccordionItem : ComponentBase {
    [Parameter]
    public string Title { get; set; } = "";

    [Parameter]
    public RenderFragment? Subtitle { get; set; }

    [Parameter]
    public RenderFragment? Icon { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public bool Disabled { get; set; } = false;

    [Parameter]
    public bool DefaultExpanded { get; set; } = false;

    [CascadingParameter]
    public SbAccordion? Parent { get; set; }

    private bool _isExpanded;
    /// <summary>
    /// A new GUID per instance, in N format, keeps the id unique when several items share a page,
    /// so aria-controls points at this item's own content.
    /// </summary>
    private string _contentId = $"accordion-content-{Guid.NewGuid():N}";

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sb-accordion-item " + (_isExpanded ? "sb-accordion-item--expanded" : "") + " " + (Disabled ? "sb-accordion-item--disabled" : ""));

        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "type", "button");
        builder.AddAttribute(4, "class", "sb-accordion-item__header");
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Toggle));
        // Blazor drops a boolean attribute whose value is false, so the button is disabled only
        // when Disabled is true.
        builder.AddAttribute(6, "disabled", Disabled);
        builder.AddAttribute(7, "aria-expanded", _isExpanded ? "true" : "false");
        builder.AddAttribute(8, "aria-controls", _contentId);

        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "sb-accordion-item__header-start");
        if (Icon is not null) {
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "sb-accordion-item__icon");
            builder.AddContent(13, Icon);
            builder.CloseElement();
        }
        builder.OpenElement(14, "span");
        builder.AddAttribute(15, "class", "sb-accordion-item__header-text");
        builder.OpenElement(16, "span");
        builder.AddAttribute(17, "class", "sb-accordion-item__title");
        builder.AddContent(18, Title);
        builder.CloseElement();
        if (Subtitle is not null) {
            builder.OpenElement(19, "span");
            builder.AddAttribute(20, "class", "sb-accordion-item__subtitle");
            builder.AddContent(21, Subtitle);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(22, "\n        ");
        builder.OpenElement(23, "span");
        builder.AddAttribute(24, "class", "sb-accordion-item__chevron");
        builder.OpenComponent<SbIcon>(25);
        builder.AddComponentParameter(26, "Name", "chevron-down");
        builder.AddComponentParameter(27, "Size", SbSize.Sm);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(28, "\n    \n    ");
        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "sb-accordion-item__content " + (_isExpanded ? "sb-accordion-item__content--expanded" : ""));
        builder.AddAttribute(31, "id", _contentId);
        // When _isExpanded is true this value is false, so the hidden attribute is left out and
        // the content shows.
        builder.AddAttribute(32, "hidden", !_isExpanded);
        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "sb-accordion-item__body");
        builder.AddContent(35, ChildContent);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override void OnInitialized() {
        _isExpanded = DefaultExpanded;

        // The default applies once, when the item joins its accordion, so a later toggle of this
        // item or a sibling is not undone. With Multiple false, two default-expanded items leave
        // only the last one to register open.
        if (DefaultExpanded) {
            Parent?.EnsureDefaultExpanded(this);
        }
    }

    /// <summary>
    /// Runs after OnInitialized and on each re-render driven from above, so the accordion's set
    /// overrides the DefaultExpanded value copied there.
    /// </summary>
    protected override void OnParametersSet() {
        if (Parent is not null) {
            _isExpanded = Parent.IsExpanded(this);
        }
    }

    /// <summary>
    /// Disabled items ignore clicks. With a parent, the accordion decides the result because
    /// opening this item may close a sibling, and the flag is read back from it. A standalone item
    /// just flips its flag and is re-rendered by the event callback.
    /// </summary>
    private async Task Toggle() {
        if (Disabled) return;

        if (Parent is not null) {
            await Parent.ToggleItem(this);
            _isExpanded = Parent.IsExpanded(this);
            StateHasChanged();
        } else {
            _isExpanded = !_isExpanded;
        }
    }
}
