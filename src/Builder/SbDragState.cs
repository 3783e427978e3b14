using System.Runtime.CompilerServices;
using Microsoft.JSInterop;

namespace ValdeRa.VelneNix.Components.Builder;

/// <summary>
/// What the user is dragging: the Data and ItemType of the <see cref="SbDraggableItem"/> under
/// drag, read by the <see cref="SbDropZone"/> it is dropped on. There is one per circuit, keyed by
/// the circuit's own script runtime, so users never see each other's drags and the host
/// registers nothing.
/// </summary>
internal sealed class SbDragState
{
    private static readonly ConditionalWeakTable<IJSRuntime, SbDragState> States = new();

    public object? Data { get; set; }

    public string? ItemType { get; set; }

    /// <summary>The state of the circuit that owns <paramref name="jsRuntime"/>.</summary>
    public static SbDragState For(IJSRuntime jsRuntime) => States.GetValue(jsRuntime, _ => new SbDragState());
}
