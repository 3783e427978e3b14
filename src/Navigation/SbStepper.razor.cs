/*
 * Renders a multi-step wizard with three parts: a header row with one button per registered step,
 * a content area that cascades this stepper to its child content, and optional Back and
 * Next/Finish buttons. The order of the `_steps` list is the display order, and a step's position
 * in it is its index. `ActiveIndex` sets each step's status and which one counts as active. Every
 * navigation path changes `ActiveIndex` locally first and then raises `ActiveIndexChanged`, so a
 * two-way-bound host receives the new value. Finish only raises `OnFinish` and leaves
 * `ActiveIndex` as it is.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using ValdeRa.VelneNix.Localization;

namespace ValdeRa.VelneNix.Components.Navigation;

/// <summary>
/// Multi-step wizard/progress component
/// </summary>
public class SbStepper : ComponentBase
{
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public int ActiveIndex { get; set; }

    [Parameter]
    public EventCallback<int> ActiveIndexChanged { get; set; }

    [Parameter]
    public SbStepperOrientation Orientation { get; set; }

    /// <summary>
    /// Defaults to true. When true, header buttons for later steps are disabled and `GoToStep`
    /// ignores forward jumps, but Next still advances one step at a time.
    /// </summary>
    [Parameter]
    public bool Linear { get; set; } = true;

    [Parameter]
    public bool ShowNavigation { get; set; } = true;

    [Parameter]
    public EventCallback OnFinish { get; set; }

    [Parameter]
    public string? BackText { get; set; }

    [Parameter]
    public string? NextText { get; set; }

    [Parameter]
    public string? FinishText { get; set; }

    [Parameter]
    public string? OptionalText { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Inject]
    private IStringLocalizer<VelneNixResource> L { get; set; } = default!;

    /// <summary>
    /// Registration order is display order, and a step's position here is its index in every
    /// comparison with `ActiveIndex`.
    /// </summary>
    private List<SbStep> _steps = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // Any orientation other than Vertical, including the enum's default value, gives the
        // horizontal class. A null `Class` only leaves a trailing space.
        builder.AddAttribute(1, "class", "sb-stepper " + (Orientation == SbStepperOrientation.Vertical ? "sb-stepper--vertical" : "sb-stepper--horizontal") + " " + Class);

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "sb-stepper__steps");
        // Pairs each step with its position, so the index shown matches what `_steps.IndexOf`
        // returns in `IsStepActive`.
        foreach (var (step, index) in _steps.Select((s, i) => (s, i)))
        {
            // With `ActiveIndex` 2, steps 0 and 1 are completed, step 2 is active, and step 3
            // onward are pending.
            var status = GetStepStatus(index);

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "sb-stepper__step sb-stepper__step--" + status + " " + (step.Optional ? "sb-stepper__step--optional" : ""));

            builder.OpenElement(6, "button");
            builder.AddAttribute(7, "type", "button");
            builder.AddAttribute(8, "class", "sb-stepper__step-button");
            // Only forward steps are disabled, and only in linear mode. Going back through the
            // header is always allowed.
            builder.AddAttribute(9, "disabled", Linear && index > ActiveIndex);
            // The deconstructed `index` is a fresh variable on each iteration, so each button
            // jumps to its own step.
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToStep(index)));

            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "sb-stepper__step-indicator");
            // A completed step shows the check mark in place of its icon or number, so a step's
            // icon appears only while it is active or pending.
            if (status == "completed")
            {
                builder.AddMarkupContent(13, "<span>✓</span>");
            }
            else if (step.Icon != null)
            {
                builder.AddContent(14, step.Icon);
            }
            else
            {
                builder.OpenElement(15, "span");
                // The number is one-based: index 0 shows 1.
                builder.AddContent(16, index + 1);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.AddMarkupContent(17, "\n                    ");

            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", "sb-stepper__step-labels");
            builder.OpenElement(20, "span");
            builder.AddAttribute(21, "class", "sb-stepper__step-label");
            builder.AddContent(22, step.Label);
            builder.CloseElement();
            if (step.Optional)
            {
                builder.OpenElement(23, "span");
                builder.AddAttribute(24, "class", "sb-stepper__step-optional");
                // A caller-supplied `OptionalText` overrides the localized default.
                builder.AddContent(25, OptionalText ?? L["Optional"].Value);
                builder.CloseElement();
            }
            if (!string.IsNullOrEmpty(step.Description))
            {
                builder.OpenElement(26, "span");
                builder.AddAttribute(27, "class", "sb-stepper__step-description");
                builder.AddContent(28, step.Description);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();

            // Connectors sit only between steps, never after the last one. With `ActiveIndex` 2,
            // the connectors after steps 0 and 1 get the completed class.
            if (index < _steps.Count - 1)
            {
                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "sb-stepper__connector " + (index < ActiveIndex ? "sb-stepper__connector--completed" : ""));
                builder.CloseElement();
            }

            builder.CloseElement();
        }
        builder.CloseElement();

        builder.AddMarkupContent(31, "\n    \n    ");

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "sb-stepper__content");
        // Descendants receive this instance, which is how they can reach `RegisterStep`,
        // `UnregisterStep` and `IsStepActive`.
        builder.OpenComponent<CascadingValue<SbStepper>>(34);
        builder.AddComponentParameter(35, "Value", this);
        builder.AddComponentParameter(36, "ChildContent", (RenderFragment)(childBuilder => childBuilder.AddContent(37, ChildContent)));
        builder.CloseComponent();
        builder.CloseElement();

        if (ShowNavigation)
        {
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "sb-stepper__navigation");

            builder.OpenElement(40, "button");
            builder.AddAttribute(41, "type", "button");
            builder.AddAttribute(42, "class", "sb-stepper__back");
            // Back is disabled on the first step. `Previous` also guards against going below zero.
            builder.AddAttribute(43, "disabled", ActiveIndex == 0);
            builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Previous));
            builder.AddContent(45, BackText ?? L["Previous"].Value);
            builder.CloseElement();

            // On the last step, Finish replaces Next. With no steps, `Count - 1` is -1, so Finish
            // is shown.
            if (ActiveIndex < _steps.Count - 1)
            {
                builder.OpenElement(46, "button");
                builder.AddAttribute(47, "type", "button");
                builder.AddAttribute(48, "class", "sb-stepper__next");
                builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Next));
                builder.AddContent(50, NextText ?? L["Next"].Value);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(51, "button");
                builder.AddAttribute(52, "type", "button");
                builder.AddAttribute(53, "class", "sb-stepper__finish");
                builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Finish));
                builder.AddContent(55, FinishText ?? L["Finish"].Value);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    internal void RegisterStep(SbStep step)
    {
        if (!_steps.Contains(step))
        {
            _steps.Add(step);
            // Re-renders so that the header gains the new step's button.
            StateHasChanged();
        }
    }

    internal void UnregisterStep(SbStep step)
    {
        // Later steps shift down one index, and `ActiveIndex` is not adjusted, so the same index
        // now points to the step that followed. Removing an unknown step changes nothing but still
        // re-renders.
        _steps.Remove(step);
        StateHasChanged();
    }

    /// <summary>
    /// An unregistered step gets -1 from `IndexOf`, so it counts as active only if `ActiveIndex` is
    /// -1.
    /// </summary>
    internal bool IsStepActive(SbStep step) => _steps.IndexOf(step) == ActiveIndex;

    private string GetStepStatus(int index)
    {
        if (index < ActiveIndex) return "completed";
        if (index == ActiveIndex) return "active";
        return "pending";
    }

    private async Task GoToStep(int index)
    {
        if (Linear && index > ActiveIndex) return; // Can't skip ahead in linear mode
        
        // Backward jumps are always taken, and so is any jump when `Linear` is false. The header
        // only passes indices of existing steps.
        ActiveIndex = index;
        await ActiveIndexChanged.InvokeAsync(ActiveIndex);
    }

    private async Task Previous()
    {
        if (ActiveIndex > 0)
        {
            ActiveIndex--;
            await ActiveIndexChanged.InvokeAsync(ActiveIndex);
        }
    }

    private async Task Next()
    {
        if (ActiveIndex < _steps.Count - 1)
        {
            // Bounded by the step count, so Next never moves past the last step.
            ActiveIndex++;
            await ActiveIndexChanged.InvokeAsync(ActiveIndex);
        }
    }

    private async Task Finish()
    {
        // No step check and no index change happen here; what finishing means is left entirely to
        // the host.
        await OnFinish.InvokeAsync();
    }
}
