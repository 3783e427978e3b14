/*
 * Renders a step's content only while its cascaded SbStepper reports the step active. The step
 * stays registered with that stepper from assignment until disposal.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValdeRa.VelneNix.Components.Navigation;

public class SbStep : ComponentBase, IDisposable {
    private SbStepper? _parent;

    [Parameter]
    public string Label { get; set; } = "";

    [Parameter]
    public string? Description { get; set; }

    [Parameter]
    public RenderFragment? Icon { get; set; }

    [Parameter]
    public bool Optional { get; set; } = false;

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [CascadingParameter]
    public SbStepper? Parent {
        get => _parent;
        // Moves the registration when the cascaded stepper changes. Assigning the same instance
        // again does nothing, so repeated parameter updates do not register the step twice.
        set {
            if (_parent != value) {
                _parent?.UnregisterStep(this);
                _parent = value;
                _parent?.RegisterStep(this);
            }
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        if (_parent != null && _parent.IsStepActive(this)) {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "sb-step-content");
            builder.AddContent(2, ChildContent);
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Unregisters so the stepper drops this step when it leaves the page.
    /// </summary>
    public void Dispose() {
        _parent?.UnregisterStep(this);
    }
}
