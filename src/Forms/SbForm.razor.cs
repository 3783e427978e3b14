/*
 * Wraps EditForm with optional data-annotation validation, a validation summary, a content area
 * and a footer. Submissions go through HandleValidSubmit and HandleInvalidSubmit, which record the
 * outcome in _hasSubmitted and _isValid before passing the EditContext on to the caller. The
 * render fragment reads those two flags to decide whether the summary appears.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValdeRa.VelneNix.Components.Forms;

/// <summary>
/// SbForm component.
/// </summary>
public class SbForm : ComponentBase
{
    /// <summary>
    /// Handed to EditForm, which builds the EditContext that it cascades to child content such as
    /// field error components.
    /// </summary>
    [Parameter]
    public object Model { get; set; } = new object();

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public RenderFragment? FooterContent { get; set; }

    [Parameter]
    public bool EnableDataAnnotationsValidation { get; set; } = true;

    [Parameter]
    public bool ShowValidationSummary { get; set; } = true;

    [Parameter]
    public EventCallback<EditContext> OnValidSubmit { get; set; }

    [Parameter]
    public EventCallback<EditContext> OnInvalidSubmit { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// The summary shows only after the most recent submit failed validation; a later valid submit
    /// hides it again.
    /// </summary>
    private bool _hasSubmitted;
    private bool _isValid = true;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EditForm>(0);
        builder.AddComponentParameter(1, "Model", Model);
        builder.AddComponentParameter(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
        builder.AddComponentParameter(3, "OnInvalidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleInvalidSubmit));
        builder.AddComponentParameter(4, "class", GetFormClass());
        // Unmatched attributes given to this component are passed on to EditForm.
        builder.AddMultipleAttributes(5, AdditionalAttributes);
        // The EditContext argument of the fragment is not used; children reach the context through
        // the cascade that EditForm provides.
        builder.AddAttribute(6, "ChildContent", (RenderFragment<EditContext>)(context => content =>
        {
            if (EnableDataAnnotationsValidation)
            {
                // Rendered inside EditForm so it attaches to that form's EditContext and runs
                // data-annotation rules on field changes and on submit.
                content.OpenComponent<DataAnnotationsValidator>(7);
                content.CloseComponent();
            }

            if (ShowValidationSummary && _hasSubmitted && !_isValid)
            {
                content.OpenElement(8, "div");
                content.AddAttribute(9, "class", "sb-form__validation-summary");
                content.OpenComponent<ValidationSummary>(10);
                content.CloseComponent();
                content.CloseElement();
            }

            content.OpenElement(11, "div");
            content.AddAttribute(12, "class", "sb-form__content");
            content.AddContent(13, ChildContent);
            content.CloseElement();

            if (FooterContent != null)
            {
                content.OpenElement(14, "div");
                content.AddAttribute(15, "class", "sb-form__footer");
                content.AddContent(16, FooterContent);
                content.CloseElement();
            }
        }));
        builder.CloseComponent();
    }

    private async Task HandleValidSubmit(EditContext context)
    {
        // The flags change before the caller is awaited; because the callback targets this
        // component, it re-renders afterwards and the summary follows the new flags.
        _hasSubmitted = true;
        _isValid = true;
        await OnValidSubmit.InvokeAsync(context);
    }

    private async Task HandleInvalidSubmit(EditContext context)
    {
        _hasSubmitted = true;
        _isValid = false;
        await OnInvalidSubmit.InvokeAsync(context);
    }

    private string GetFormClass()
    {
        var baseClass = "sb-form";
        return !string.IsNullOrEmpty(Class)
            ? $"{baseClass} {Class}"
            : baseClass;
    }
}
