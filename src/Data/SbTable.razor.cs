using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ValdeRa.VelneNix.Components.Data;

/// <summary>
/// Table component.
/// </summary>
/// <typeparam name="TItem">The type of data item.</typeparam>
public class SbTable<TItem> : ComponentBase
{
    /// <summary>
    /// Table items.
    /// </summary>
    [Parameter] public IEnumerable<TItem>? Items { get; set; }
    
    /// <summary>
    /// Row template.
    /// </summary>
    [Parameter] public RenderFragment<TItem>? RowTemplate { get; set; }
    
    /// <summary>
    /// Header content.
    /// </summary>
    [Parameter] public RenderFragment? HeaderContent { get; set; }
    
    /// <summary>
    /// Footer content.
    /// </summary>
    [Parameter] public RenderFragment? FooterContent { get; set; }
    
    /// <summary>
    /// Empty state content.
    /// </summary>
    [Parameter] public RenderFragment? EmptyContent { get; set; }
    
    /// <summary>
    /// Whether to show striped rows.
    /// </summary>
    [Parameter] public bool Striped { get; set; } = false;
    
    /// <summary>
    /// Whether to show bordered table.
    /// </summary>
    [Parameter] public bool Bordered { get; set; } = false;
    
    /// <summary>
    /// Whether to show hover effect.
    /// </summary>
    [Parameter] public bool Hover { get; set; } = true;
    
    /// <summary>
    /// Whether to use compact rows.
    /// </summary>
    [Parameter] public bool Compact { get; set; } = false;
    
    /// <summary>
    /// Callback when row is clicked.
    /// </summary>
    [Parameter] public EventCallback<TItem> OnRowClick { get; set; }
    
    /// <summary>
    /// Additional CSS class.
    /// </summary>
    [Parameter] public string? Class { get; set; }

    /// <summary>
    /// Always emits the container, the table and a tbody. The thead and tfoot appear only when
    /// their content is set, so an empty table still has a body element.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sb-table-container " + Class);

        builder.OpenElement(2, "table");
        // Each flag adds its own modifier class. Unset flags leave an empty slot, so the class
        // string can hold runs of spaces.
        builder.AddAttribute(3, "class", $"sb-table {(Striped ? "sb-table--striped" : "")} {(Hover ? "sb-table--hover" : "")} {(Bordered ? "sb-table--bordered" : "")} {(Compact ? "sb-table--compact" : "")}");

        if (HeaderContent != null)
        {
            builder.OpenElement(4, "thead");
            builder.AddAttribute(5, "class", "sb-table__head");
            builder.AddContent(6, HeaderContent);
            builder.CloseElement();
        }

        builder.OpenElement(7, "tbody");
        builder.AddAttribute(8, "class", "sb-table__body");

        // A null or empty Items goes to the empty-state row. If EmptyContent is also null, the
        // body is left empty.
        if (Items != null && Items.Any())
        {
            foreach (var item in Items)
            {
                // The sequence numbers mark the position in this code, not the row index, so every
                // row reuses the same numbers.
                builder.OpenElement(9, "tr");
                builder.AddAttribute(10, "class", "sb-table__row");
                // Each row gets a click handler even when OnRowClick is unbound; invoking an unset
                // EventCallback does nothing. The foreach variable is fresh per pass, so each row
                // reports its own item.
                builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnRowClick.InvokeAsync(item)));
                // RowTemplate is required whenever Items has entries.
                builder.AddContent(12, RowTemplate!(item));
                builder.CloseElement();
            }
        }
        else if (EmptyContent != null)
        {
            builder.OpenElement(13, "tr");
            builder.OpenElement(14, "td");
            // A colspan of 100 lets the single empty cell span the header row for up to 100
            // columns.
            builder.AddAttribute(15, "colspan", "100");
            builder.AddAttribute(16, "class", "sb-table__empty");
            builder.AddContent(17, EmptyContent);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();

        if (FooterContent != null)
        {
            builder.OpenElement(18, "tfoot");
            builder.AddAttribute(19, "class", "sb-table__foot");
            builder.AddContent(20, FooterContent);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }
}
