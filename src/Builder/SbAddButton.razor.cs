/*
 * Renders a plus button that either raises OnAdd straight away when Options is empty, or opens and
 * closes a dropdown menu of the options. _isOpen is the one piece of state, and it drives the
 * active and rotated CSS classes, aria-expanded and whether the menu is rendered. Opening
 * registers the container element with a script click-away helper, passing a lazily created
 * DotNetObjectReference so script can call OnClickAway. A second click on the button, choosing an
 * option, or a click-away each close the menu. Dispose unregisters and releases the reference.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace ValdeRa.VelneNix.Components.Builder;

/// <summary>
/// Add button (+) with dropdown catalog.
/// </summary>
/// <example>
/// ```razor
/// <SbAddButton Options="sectionOptions" OnOptionSelected="AddSection" />
/// ```
/// </example>
public class SbAddButton : ComponentBase, IDisposable
{
    /// <summary>
    /// Button label.
    /// </summary>
    [Parameter] public string? Label { get; set; }

    /// <summary>
    /// Custom icon.
    /// </summary>
    [Parameter] public RenderFragment? Icon { get; set; }

    /// <summary>
    /// Catalog options shown on click.
    /// </summary>
    [Parameter] public List<SbAddOption> Options { get; set; } = new();

    /// <summary>
    /// Button variant.
    /// </summary>
    [Parameter] public SbAddButtonVariant Variant { get; set; } = SbAddButtonVariant.Default;

    /// <summary>
    /// Button size.
    /// </summary>
    [Parameter] public SbAddButtonSize Size { get; set; } = SbAddButtonSize.Medium;

    /// <summary>
    /// Whether button is disabled.
    /// </summary>
    [Parameter] public bool Disabled { get; set; }

    /// <summary>
    /// Callback when option is selected.
    /// </summary>
    [Parameter] public EventCallback<SbAddOption> OnOptionSelected { get; set; }

    /// <summary>
    /// Callback when button is clicked (without catalog).
    /// </summary>
    [Parameter] public EventCallback OnAdd { get; set; }

    /// <summary>
    /// Additional CSS class.
    /// </summary>
    [Parameter] public string? Class { get; set; }

    /// <summary>
    /// Accessibility label.
    /// </summary>
    [Parameter] public string AriaLabel { get; set; } = "Add item";

    /// <summary>
    /// Calls the script helpers by name, so "VelneNix.clickAway.register" and "unregister" must
    /// exist on the page.
    /// </summary>
    [Inject] private IJSRuntime JSRuntime { get; set; } = null!;

    /// <summary>
    /// Filled in during render by the capture on the outer div, so it is set before any click can
    /// reach Toggle; register and unregister both pass it, so they refer to the same element.
    /// </summary>
    private ElementReference _containerRef;
    /// <summary>
    /// Stays null until the menu first opens; Dispose treats null as a sign that nothing was ever
    /// registered.
    /// </summary>
    private DotNetObjectReference<SbAddButton>? _dotNetRef;
    private bool _isOpen;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // A null Class leaves a trailing space, e.g. "sb-add-button-container ".
        builder.AddAttribute(1, "class", "sb-add-button-container " + Class);
        builder.AddElementReferenceCapture(2, value => _containerRef = value);

        builder.OpenElement(3, "button");
        builder.AddAttribute(4, "type", "button");
        // Enum names are lowercased, e.g. Primary and Large while open give "sb-add-button primary
        // large sb-add-button--active".
        builder.AddAttribute(5, "class", $"sb-add-button {Variant.ToString().ToLower()} {Size.ToString().ToLower()} {(_isOpen ? "sb-add-button--active" : "")}");
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Toggle));
        // With false, Blazor leaves the disabled attribute out.
        builder.AddAttribute(7, "disabled", Disabled);
        builder.AddAttribute(8, "aria-label", AriaLabel);
        builder.AddAttribute(9, "aria-expanded", _isOpen ? "true" : "false");

        // A custom Icon replaces the default "+" span, so the rotated class only ever applies to
        // the default icon.
        if (Icon != null)
        {
            builder.AddContent(10, Icon);
        }
        else
        {
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "sb-add-button__icon " + (_isOpen ? "sb-add-button__icon--rotated" : ""));
            builder.AddContent(13, "+");
            builder.CloseElement();
        }

        if (!string.IsNullOrEmpty(Label))
        {
            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "sb-add-button__label");
            builder.AddContent(16, Label);
            builder.CloseElement();
        }

        builder.CloseElement();

        // Toggle never opens the menu when there are no options, so this check only guards against
        // Options shrinking while the menu is open.
        if (_isOpen && Options.Any())
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "sb-add-button__menu");

            // Every option reuses the same sequence numbers and has no key, so on re-render the
            // menu buttons are matched by position.
            foreach (var option in Options)
            {
                builder.OpenElement(19, "button");
                builder.AddAttribute(20, "type", "button");
                builder.AddAttribute(21, "class", "sb-add-button__option");
                // Each foreach iteration has its own option variable, so each button's lambda
                // selects its own option.
                builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectOption(option)));
                builder.AddAttribute(23, "disabled", option.Disabled);

                // Icon is a string here and is added as text, not markup; it wins over IconText,
                // and when both are empty no icon span is rendered.
                if (option.Icon != null)
                {
                    builder.OpenElement(24, "span");
                    builder.AddAttribute(25, "class", "sb-add-button__option-icon");
                    builder.AddContent(26, option.Icon);
                    builder.CloseElement();
                }
                else if (!string.IsNullOrEmpty(option.IconText))
                {
                    builder.OpenElement(27, "span");
                    builder.AddAttribute(28, "class", "sb-add-button__option-icon");
                    builder.AddContent(29, option.IconText);
                    builder.CloseElement();
                }

                builder.OpenElement(30, "span");
                builder.AddAttribute(31, "class", "sb-add-button__option-label");
                builder.AddContent(32, option.Label);
                builder.CloseElement();

                if (!string.IsNullOrEmpty(option.Description))
                {
                    builder.OpenElement(33, "span");
                    builder.AddAttribute(34, "class", "sb-add-button__option-description");
                    builder.AddContent(35, option.Description);
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private async Task Toggle()
    {
        // The button also carries the disabled attribute; this check stops the handler from acting
        // even if a click still arrives.
        if (Disabled) return;

        // With no options the click is a plain add, and _isOpen stays false.
        if (!Options.Any())
        {
            await OnAdd.InvokeAsync();
            return;
        }

        _isOpen = !_isOpen;

        if (_isOpen)
        {
            // The reference lets script call OnClickAway on this instance; one serves every open.
            _dotNetRef ??= DotNetObjectReference.Create(this);
            // The last argument must match the name of the JSInvokable method below, so renaming
            // OnClickAway breaks the callback.
            await JSRuntime.InvokeVoidAsync("VelneNix.clickAway.register", _containerRef, _dotNetRef, "OnClickAway");
        }
        else
        {
            await JSRuntime.InvokeVoidAsync("VelneNix.clickAway.unregister", _containerRef);
        }
    }

    private async Task SelectOption(SbAddOption option)
    {
        if (option.Disabled) return;

        // Closing before the callback means the menu is already shut by the time the parent
        // handles the selection.
        _isOpen = false;
        await JSRuntime.InvokeVoidAsync("VelneNix.clickAway.unregister", _containerRef);
        await OnOptionSelected.InvokeAsync(option);
    }

    [JSInvokable]
    public async Task OnClickAway()
    {
        if (_isOpen)
        {
            _isOpen = false;
            // The call comes through JS interop rather than a Blazor UI event, so nothing
            // re-renders on its own; InvokeAsync runs StateHasChanged on the renderer's context.
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Removes any click-away listening (a click-away close leaves it registered) and releases the
    /// .NET reference so script can no longer call into this instance.
    /// </summary>
    public void Dispose()
    {
        // Dispose is synchronous, so the unregister task is discarded and not awaited.
        if (_dotNetRef != null) _ = JSRuntime.InvokeVoidAsync("VelneNix.clickAway.unregister", _containerRef);
        _dotNetRef?.Dispose();
    }
}

/// <summary>
/// Add option.
/// </summary>
public class SbAddOption
{
    /// <summary>
    /// Each instance gets a fresh GUID string, so two options with the same label still have
    /// distinct Ids.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string Label { get; set; } = string.Empty;
    public string? Icon { get; set; }
    public string? IconText { get; set; }
    public string? Description { get; set; }
    public bool Disabled { get; set; }
    /// <summary>
    /// SbAddButton never reads Category.
    /// </summary>
    public string? Category { get; set; }

    /// <summary>
    /// Creates new option.
    /// </summary>
    public SbAddOption() { }

    /// <summary>
    /// Creates new option with label and optional icon.
    /// </summary>
    public SbAddOption(string label, string? icon = null)
    {
        Label = label;
        Icon = icon;
    }
}

public enum SbAddButtonVariant
{
    Default,
    Primary,
    Outline,
    Ghost
}

public enum SbAddButtonSize
{
    Small,
    Medium,
    Large
}
