/*
 * Shows the validation messages that the surrounding form's EditContext holds for one model field,
 * each as a span or through a caller template. The component listens to the context's
 * validation-change event. It recomputes its message list on that event and on every parameter
 * set, and removes its handler on disposal. _subscribedContext tracks which context currently
 * holds the handler.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValdeRa.VelneNix.Components.Forms;

/// <summary>
/// SbFieldError component.
/// </summary>
public class SbFieldError : ComponentBase, IDisposable
{
    /// <summary>
    /// Cascaded from an enclosing form; when it is null no messages are looked up and nothing
    /// renders.
    /// </summary>
    [CascadingParameter]
    private EditContext? EditContext { get; set; }

    /// <summary>
    /// The context the handler is attached to, kept apart from EditContext so the handler can be
    /// removed from the old one when the cascade changes.
    /// </summary>
    private EditContext? _subscribedContext;

    [Parameter]
    public Expression<Func<object>>? For { get; set; }

    [Parameter]
    public RenderFragment<string>? Template { get; set; }

    [Parameter]
    public string? Class { get; set; }

    private IEnumerable<string> _errors = Enumerable.Empty<string>();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // No messages means no markup at all, not even an empty span.
        if (!_errors.Any())
        {
            return;
        }

        if (Template != null)
        {
            foreach (var error in _errors)
            {
                builder.AddContent(0, Template(error));
            }
        }
        else
        {
            foreach (var error in _errors)
            {
                builder.OpenElement(1, "span");
                builder.AddAttribute(2, "class", "sb-field-error " + Class);
                builder.AddContent(3, error);
                builder.CloseElement();
            }
        }
    }

    protected override void OnInitialized()
    {
        if (EditContext != null)
        {
            EditContext.OnValidationStateChanged += HandleValidationStateChanged;
            _subscribedContext = EditContext;
            UpdateErrors();
        }
    }

    protected override void OnParametersSet()
    {
        // A replaced EditContext (the form's model changed) takes over the subscription.
        if (EditContext != _subscribedContext)
        {
            if (_subscribedContext != null) _subscribedContext.OnValidationStateChanged -= HandleValidationStateChanged;
            _subscribedContext = EditContext;
            if (EditContext != null) EditContext.OnValidationStateChanged += HandleValidationStateChanged;
        }
        UpdateErrors();
    }

    private void HandleValidationStateChanged(object? sender, ValidationStateChangedEventArgs e)
    {
        UpdateErrors();
        // The handler is a plain event, not a Blazor EventCallback, so the redraw has to be
        // requested here.
        StateHasChanged();
    }

    private void UpdateErrors()
    {
        if (EditContext == null || For == null)
        {
            _errors = Enumerable.Empty<string>();
            return;
        }

        var fieldId = FieldIdentifier.Create(For);
        _errors = EditContext.GetValidationMessages(fieldId);
    }

    /// <summary>
    /// Detaches from the context so it stops calling into this component once it has been removed.
    /// </summary>
    public void Dispose()
    {
        if (_subscribedContext != null)
        {
            _subscribedContext.OnValidationStateChanged -= HandleValidationStateChanged;
        }
    }
}
