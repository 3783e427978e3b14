/*
 * Lays out a single form field: an optional label tied to InputId, the caller's input in a
 * wrapper, and below it either helper text or an error message. An error text takes precedence. It
 * hides the helper and adds an error class to the wrapper alongside any disabled and caller
 * classes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValdeRa.VelneNix.Components.Forms;

/// <summary>
/// SbFormField component.
/// </summary>
public class SbFormField : ComponentBase
{
    [Parameter]
    public string? Label { get; set; }

    [Parameter]
    public string? HelperText { get; set; }

    [Parameter]
    public string? ErrorText { get; set; }

    [Parameter]
    public bool Required { get; set; }

    [Parameter]
    public bool Disabled { get; set; }

    [Parameter]
    public string? InputId { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public string? Style { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Example: InputId "email" gives ids "email-helper" and "email-error"; with no InputId they
    /// become "-helper" and "-error".
    /// </summary>
    private string HelperId => $"{InputId}-helper";
    private string ErrorId => $"{InputId}-error";

    /// <summary>
    /// Example: ErrorText set, Disabled true and Class "wide" give "sb-form-field
    /// sb-form-field--error sb-form-field--disabled wide"; a whitespace-only Class is left out.
    /// </summary>
    private string CssClass
    {
        get
        {
            var classes = new List<string> { "sb-form-field" };

            if (!string.IsNullOrEmpty(ErrorText))
            {
                classes.Add("sb-form-field--error");
            }

            if (Disabled)
            {
                classes.Add("sb-form-field--disabled");
            }

            if (!string.IsNullOrWhiteSpace(Class))
            {
                classes.Add(Class);
            }

            return string.Join(" ", classes);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", CssClass);
        builder.AddAttribute(2, "style", Style);
        // Added after class and style, so a class or style among these attributes takes the place
        // of the computed one.
        builder.AddMultipleAttributes(3, AdditionalAttributes);

        if (!string.IsNullOrEmpty(Label))
        {
            builder.OpenElement(4, "label");
            builder.AddAttribute(5, "class", "sb-form-field__label");
            // A null InputId leaves the for attribute out, since Blazor omits attributes whose
            // value is null.
            builder.AddAttribute(6, "for", InputId);
            builder.AddContent(7, Label);
            if (Required)
            {
                // The asterisk is aria-hidden, so screen readers do not announce it.
                builder.AddMarkupContent(8, "<span class=\"sb-form-field__required\" aria-hidden=\"true\">*</span>");
            }
            builder.CloseElement();
        }

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "sb-form-field__input");
        builder.AddContent(11, ChildContent);
        builder.CloseElement();

        if (!string.IsNullOrEmpty(HelperText) && string.IsNullOrEmpty(ErrorText))
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "sb-form-field__helper");
            builder.AddAttribute(14, "id", HelperId);
            builder.AddContent(15, HelperText);
            builder.CloseElement();
        }

        if (!string.IsNullOrEmpty(ErrorText))
        {
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "sb-form-field__error");
            builder.AddAttribute(18, "id", ErrorId);
            // The alert role makes assistive technology announce the error when it appears.
            builder.AddAttribute(19, "role", "alert");
            builder.AddContent(20, ErrorText);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
