using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValdeRa.VelneNix.Components.Forms;

/// <summary>
/// Validation summary that displays all validation errors from an EditForm's EditContext.
/// </summary>
public class SbValidationSummary : ComponentBase, IDisposable
{
    /// <summary>
    /// Without a cascading EditContext (outside an EditForm) the summary never subscribes and
    /// renders nothing.
    /// </summary>
    [CascadingParameter] private EditContext? EditContext { get; set; }
    private EditContext? _subscribedContext;
    private IEnumerable<string> _errors = Enumerable.Empty<string>();

    /// <summary>
    /// Title displayed above the validation messages.
    /// </summary>
    [Parameter] public string Title { get; set; } = "Please correct the following errors:";

    /// <summary>
    /// When true, only displays errors that are in the model but not in ValidationMessage components.
    /// </summary>
    [Parameter] public bool ShowModelErrorsOnly { get; set; }

    /// <summary>
    /// CSS class for the validation summary.
    /// </summary>
    [Parameter] public string? Class { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Renders no wrapper at all when there are no errors, so no empty alert region appears.
        if (!_errors.Any()) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sb-validation-summary " + Class);
        builder.AddAttribute(2, "role", "alert");

        if (!string.IsNullOrEmpty(Title))
        {
            builder.OpenElement(3, "p");
            builder.AddAttribute(4, "class", "sb-validation-summary__title");
            builder.AddContent(5, Title);
            builder.CloseElement();
        }

        builder.OpenElement(6, "ul");
        builder.AddAttribute(7, "class", "sb-validation-summary__list");
        foreach (var error in _errors)
        {
            builder.OpenElement(8, "li");
            builder.AddContent(9, error);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        if (EditContext != null)
        {
            // Subscribes at init; OnParametersSet moves the subscription to a later cascaded
            // EditContext, and Dispose leaves the one subscribed to.
            EditContext.OnValidationStateChanged += HandleValidationStateChanged;
            _subscribedContext = EditContext;
            UpdateErrors();
        }
    }

    protected override void OnParametersSet()
    {
        // A form that replaces its EditContext (for a new model) cascades the new one.
        if (EditContext != _subscribedContext)
        {
            if (_subscribedContext != null) _subscribedContext.OnValidationStateChanged -= HandleValidationStateChanged;
            _subscribedContext = EditContext;
            if (EditContext != null) EditContext.OnValidationStateChanged += HandleValidationStateChanged;
            UpdateErrors();
        }
    }

    private void HandleValidationStateChanged(object? sender, ValidationStateChangedEventArgs e)
    {
        UpdateErrors();
        StateHasChanged();
    }

    /// <summary>
    /// The result is a lazy query over the EditContext's message store, enumerated again on each
    /// render.
    /// </summary>
    private void UpdateErrors()
    {
        if (EditContext == null)
        {
            _errors = Enumerable.Empty<string>();
            return;
        }

        if (ShowModelErrorsOnly)
        {
            // Show only model-level errors that don't have associated field messages
            _errors = EditContext.GetValidationMessages(new FieldIdentifier(EditContext.Model, string.Empty));
        }
        else
        {
            _errors = EditContext.GetValidationMessages();
        }
    }

    public void Dispose()
    {
        if (_subscribedContext != null)
        {
            _subscribedContext.OnValidationStateChanged -= HandleValidationStateChanged;
        }
    }
}
