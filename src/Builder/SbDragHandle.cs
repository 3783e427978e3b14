/*
 * Renders a focusable div that serves as a drag grip, passing the browser's dragstart and dragend
 * events up to the parent. It also turns ArrowUp and ArrowDown key presses into move requests, so
 * items can be reordered without a mouse. Disabled turns off draggable, keyboard focus and key
 * handling, and adds a modifier class.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ValdeRa.VelneNix.Components.Builder;

/// <summary>
/// Drag handle for sortable items in builders.
/// </summary>
public class SbDragHandle : ComponentBase
{
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public object? Data { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public string AriaLabel { get; set; } = "Drag to reorder";
    [Parameter] public EventCallback<DragEventArgs> OnDragStarted { get; set; }
    [Parameter] public EventCallback<DragEventArgs> OnDragEnded { get; set; }
    [Parameter] public EventCallback OnMoveUp { get; set; }
    [Parameter] public EventCallback OnMoveDown { get; set; }
    [Parameter] public string? Class { get; set; }
    
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", $"sb-drag-handle {(Disabled ? "sb-drag-handle--disabled" : "")} {Class}");
        // The attribute takes the strings "true" and "false"; with "false" the browser will not
        // start a native drag from the handle.
        builder.AddAttribute(2, "draggable", Disabled ? "false" : "true");
        builder.AddAttribute(3, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, OnDragStart));
        builder.AddAttribute(4, "ondragend", EventCallback.Factory.Create<DragEventArgs>(this, OnDragEnd));
        builder.AddAttribute(5, "role", "button");
        builder.AddAttribute(6, "aria-label", AriaLabel);
        // tabindex -1 takes a disabled handle out of the Tab order, while 0 keeps an enabled one
        // in document order.
        builder.AddAttribute(7, "tabindex", Disabled ? -1 : 0);
        builder.AddAttribute(8, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        if (ChildContent != null)
        {
            builder.AddContent(9, ChildContent);
        }
        else
        {
            // This is the default grip icon, used only when no ChildContent is given.
            builder.AddMarkupContent(10, "<span class=\"sb-drag-handle__icon\">⋮⋮</span>");
        }
        builder.CloseElement();
    }
    
    private async Task OnDragStart(DragEventArgs e)
    {
        await OnDragStarted.InvokeAsync(e);
    }
    
    private async Task OnDragEnd(DragEventArgs e)
    {
        await OnDragEnded.InvokeAsync(e);
    }
    
    private async Task OnKeyDown(KeyboardEventArgs e)
    {
        // Other keys fall through the switch untouched, so Tab and Enter keep their usual
        // behaviour.
        if (Disabled) return;
        
        switch (e.Key)
        {
            case "ArrowUp":
                await OnMoveUp.InvokeAsync();
                break;
            case "ArrowDown":
                await OnMoveDown.InvokeAsync();
                break;
        }
    }
}
