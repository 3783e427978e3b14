using Microsoft.AspNetCore.Components;

namespace ValdeRa.VelneNix.Components.Forms;

/// <summary>
/// An individual select option that registers itself with the cascading option context.
/// Value types match the context's TValue parameter.
/// </summary>
public class SbSelectOption<TValue> : ComponentBase
{
    /// <summary>
    /// Gets the ISbSelectOptionContext.
    /// </summary>
    [CascadingParameter]
    internal ISbSelectOptionContext<TValue>? Context { get; set; }

    /// <summary>
    /// Gets the Value.
    /// </summary>
    [Parameter]
    public TValue? Value { get; set; }

    /// <summary>
    /// Gets the Text.
    /// </summary>
    [Parameter]
    public string? Text { get; set; }

    /// <summary>
    /// Gets the ChildContent.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Gets the Disabled.
    /// </summary>
    [Parameter]
    public bool Disabled { get; set; }

    /// <summary>
    /// Registers once at initialization and again on every parameter update. The context therefore
    /// receives a fresh info object each time and must tolerate repeat registrations of the same
    /// option.
    /// </summary>
    protected override void OnInitialized()
    {
        RegisterWithContext();
    }

    protected override void OnParametersSet()
    {
        RegisterWithContext();
    }

    private void RegisterWithContext()
    {
        // Without a cascading context nothing is registered and the option has no effect.
        Context?.RegisterOption(new SbSelectOptionInfo<TValue>
        {
            Value = Value,
            Text = Text,
            ChildContent = ChildContent,
            Disabled = Disabled
        });
    }
}
