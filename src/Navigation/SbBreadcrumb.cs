/*
 * Renders a breadcrumb trail as a nav holding an ordered list, with one list item per Items entry
 * in order. Every entry but the last becomes a link when it has an Href and is followed by an
 * aria-hidden separator. The last entry is always plain text marked as the current page. An empty
 * Items list renders an empty list.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValdeRa.VelneNix.Components.Navigation;

public class SbBreadcrumb : ComponentBase {
    [Parameter]
    public List<SbBreadcrumbItem> Items { get; set; } = new List<SbBreadcrumbItem>();

    [Parameter]
    public string Separator { get; set; } = "/";

    [Parameter]
    public string? Class { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenElement(0, "nav");
        builder.AddAttribute(1, "class", "sb-breadcrumb " + Class);
        builder.AddAttribute(2, "aria-label", "Breadcrumb");
        builder.OpenElement(3, "ol");
        builder.AddAttribute(4, "class", "sb-breadcrumb__list");

        // Pairs each entry with its index so the last one can be found; for Home, Orders and Order
        // 5, only Order 5 has isLast true.
        foreach (var (item, index) in Items.Select((item, i) => (item, i))) {
            var isLast = index == Items.Count - 1;

            builder.OpenElement(5, "li");
            builder.AddAttribute(6, "class", "sb-breadcrumb__item " + (isLast ? "sb-breadcrumb__item--current" : ""));

            // An earlier entry with a null or empty Href falls through to the plain span and is
            // still followed by a separator.
            if (!isLast && !string.IsNullOrEmpty(item.Href)) {
                builder.OpenElement(7, "a");
                builder.AddAttribute(8, "href", item.Href);
                builder.AddAttribute(9, "class", "sb-breadcrumb__link");
                if (item.Icon is not null) {
                    builder.OpenElement(10, "span");
                    builder.AddAttribute(11, "class", "sb-breadcrumb__icon");
                    // Icon is a string here, so it is rendered as text, not markup.
                    builder.AddContent(12, item.Icon);
                    builder.CloseElement();
                }
                builder.OpenElement(13, "span");
                builder.AddContent(14, item.Text);
                builder.CloseElement();
                builder.CloseElement();
            } else {
                builder.OpenElement(15, "span");
                builder.AddAttribute(16, "class", "sb-breadcrumb__text");
                // A null value leaves the attribute out, so aria-current appears only on the last
                // entry.
                builder.AddAttribute(17, "aria-current", isLast ? "page" : null);
                if (item.Icon is not null) {
                    builder.OpenElement(18, "span");
                    builder.AddAttribute(19, "class", "sb-breadcrumb__icon");
                    builder.AddContent(20, item.Icon);
                    builder.CloseElement();
                }
                builder.OpenElement(21, "span");
                builder.AddContent(22, item.Text);
                builder.CloseElement();
                builder.CloseElement();
            }

            if (!isLast) {
                builder.OpenElement(23, "span");
                builder.AddAttribute(24, "class", "sb-breadcrumb__separator");
                // Hides the separator text from screen readers.
                builder.AddAttribute(25, "aria-hidden", "true");
                builder.AddContent(26, Separator);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }
}
