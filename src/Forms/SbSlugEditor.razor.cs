/*
 * Renders a text input that turns whatever the user types into a lowercase, dash-separated slug
 * and reports it through ValueChanged. It can also show a base URL prefix, a preview of the full
 * URL, and a button that builds the slug from SourceText. Slugify does the conversion for typed
 * input and for generated slugs. ValidateSlug runs on blur and after each generation, and stores
 * its result in _validationMessage, which the next render shows. When AutoGenerate is on, a change
 * in SourceText regenerates the slug while parameters are set, and _previousSourceText stops that
 * from repeating for the same text.
 */
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using ValdeRa.VelneNix.Localization;

namespace ValdeRa.VelneNix.Components.Forms;

/// <summary>
/// Slug/URL-friendly string editor component.
/// </summary>
public class SbSlugEditor : ComponentBase
{
    [Inject] private IStringLocalizer<VelneNixResource> L { get; set; } = default!;

    /// <summary>
    /// Holds the first rule that failed in the last ValidateSlug run, or null when it passed; it is
    /// recalculated only on blur or generation, so typing alone does not change it.
    /// </summary>
    private string? _validationMessage;
    /// <summary>
    /// Last SourceText that triggered auto-generation; it is updated only while AutoGenerate is on,
    /// so turning AutoGenerate on later still generates once for the current text.
    /// </summary>
    private string? _previousSourceText;

    [Parameter]
    public string Value { get; set; } = "";

    [Parameter]
    public EventCallback<string> ValueChanged { get; set; }

    [Parameter]
    public string? BaseUrl { get; set; }

    [Parameter]
    public string? SourceText { get; set; }

    [Parameter]
    public bool AutoGenerate { get; set; }

    [Parameter]
    public bool ShowGenerateButton { get; set; } = true;

    [Parameter]
    public bool ShowPreview { get; set; } = true;

    [Parameter]
    public Func<string, Task<bool>>? CheckAvailability { get; set; }

    [Parameter]
    public string? Placeholder { get; set; }

    [Parameter]
    public bool Disabled { get; set; }

    [Parameter]
    public bool ReadOnly { get; set; }

    [Parameter]
    public bool Error { get; set; }

    [Parameter]
    public int MinLength { get; set; } = 1;

    [Parameter]
    public int MaxLength { get; set; } = 100;

    [Parameter]
    public string[] ReservedSlugs { get; set; } = [];

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public string? Style { get; set; }

    /// <summary>
    /// Builds a wrapper holding the input row, then the optional preview, error message and
    /// generate button in that order; each conditional block keeps its own fixed sequence numbers
    /// so the diff can match elements across renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", $"sb-slug-editor {(Error ? "sb-slug-editor--error" : "")} {Class}");
        builder.AddAttribute(2, "style", Style);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "sb-slug-editor__input-row");

        if (!string.IsNullOrEmpty(BaseUrl))
        {
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "sb-slug-editor__base-url");
            builder.AddContent(7, BaseUrl);
            builder.CloseElement();
        }

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "sb-slug-editor__input-wrapper");
        builder.OpenElement(10, "input");
        builder.AddAttribute(11, "type", "text");
        builder.AddAttribute(12, "class", "sb-slug-editor__input");
        builder.AddAttribute(13, "value", Value);
        builder.AddAttribute(14, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInput));
        builder.AddAttribute(15, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnBlur));
        // A Placeholder parameter wins over the localized EnterSlug_Placeholder text.
        builder.AddAttribute(16, "placeholder", Placeholder ?? L["EnterSlug_Placeholder"].Value);
        builder.AddAttribute(17, "disabled", Disabled);
        builder.AddAttribute(18, "readonly", ReadOnly);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        // The preview appears only once a slug exists, so an empty field shows no bare base URL.
        if (ShowPreview && !string.IsNullOrEmpty(Value))
        {
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "sb-slug-editor__preview");
            builder.OpenElement(21, "span");
            builder.AddAttribute(22, "class", "sb-slug-editor__preview-label");
            builder.AddContent(23, L["Preview"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(24, "\n            ");
            builder.OpenElement(25, "span");
            builder.AddAttribute(26, "class", "sb-slug-editor__preview-url");
            builder.AddContent(27, GetPreviewUrl());
            builder.CloseElement();
            builder.CloseElement();
        }

        if (!string.IsNullOrEmpty(_validationMessage))
        {
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "sb-slug-editor__error");
            builder.AddContent(30, _validationMessage);
            builder.CloseElement();
        }

        // The button is hidden when there is no SourceText, because GenerateSlug would return
        // without doing anything.
        if (ShowGenerateButton && !string.IsNullOrEmpty(SourceText))
        {
            builder.OpenElement(31, "button");
            builder.AddAttribute(32, "type", "button");
            builder.AddAttribute(33, "class", "sb-slug-editor__generate");
            builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GenerateSlug));
            builder.AddAttribute(35, "disabled", Disabled);
            builder.AddContent(36, L["GenerateFromTitle"].Value);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Auto-generate if enabled and source text changed
        if (AutoGenerate && SourceText != _previousSourceText && !string.IsNullOrEmpty(SourceText))
        {
            // Recorded before generating, so later parameter sets with the same text don't
            // regenerate. Awaited, so the check's message renders once it completes.
            _previousSourceText = SourceText;
            await GenerateSlug();
        }
    }

    /// <summary>
    /// Each keystroke is slugified before being reported, so the parent receives only the cleaned
    /// slug; Value itself is not assigned here, so the field shows the cleaned text only if the
    /// parent feeds ValueChanged back into Value.
    /// </summary>
    private async Task OnInput(ChangeEventArgs e)
    {
        var newValue = e.Value?.ToString() ?? "";
        var slugified = Slugify(newValue);
        await ValueChanged.InvokeAsync(slugified);
    }

    /// <summary>
    /// Validation waits for blur instead of running on each key, so checks such as
    /// CheckAvailability run when the user leaves the field.
    /// </summary>
    private async Task OnBlur()
    {
        await ValidateSlug();
    }

    private async Task GenerateSlug()
    {
        if (string.IsNullOrEmpty(SourceText))
        {
            return;
        }

        // Value is set first, as SbSwitch does, so the check below reads the new slug.
        var slug = Slugify(SourceText);
        Value = slug;
        await ValueChanged.InvokeAsync(slug);
        await ValidateSlug();
    }

    /// <summary>
    /// Lowercases the text, turns each whitespace run into one dash, drops every character outside
    /// a-z, 0-9 and dash, collapses repeated dashes and trims them from both ends. For example
    /// "Hello,  Big World!" becomes "hello,-big-world!" and then "hello-big-world"; letters outside
    /// ASCII such as "é" are dropped, not transliterated.
    /// </summary>
    private string Slugify(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return "";
        }

        // Convert to lowercase
        var slug = text.ToLowerInvariant();

        // Replace spaces with dashes
        slug = Regex.Replace(slug, @"\s+", "-");

        // Remove invalid characters (keep only alphanumeric and dashes)
        slug = Regex.Replace(slug, @"[^a-z0-9\-]", "");

        // Remove multiple consecutive dashes
        slug = Regex.Replace(slug, @"-+", "-");

        // Trim dashes from start and end
        slug = slug.Trim('-');

        // Truncate to max length
        if (slug.Length > MaxLength)
        {
            // Cutting can leave a dash at the end, so it is trimmed again: with MaxLength 5,
            // "abcd-efg" is cut to "abcd-" and becomes "abcd", which ends up shorter than
            // MaxLength.
            slug = slug.Substring(0, MaxLength).TrimEnd('-');
        }

        return slug;
    }

    /// <summary>
    /// Checks the rules in a fixed order (required, MinLength, MaxLength, ReservedSlugs, then
    /// CheckAvailability) and stops at the first failure, so the availability callback is called
    /// only for a slug that passed every local check. The message is cleared first, so a passing
    /// slug removes an earlier error.
    /// </summary>
    private async Task ValidateSlug()
    {
        _validationMessage = null;

        if (string.IsNullOrEmpty(Value))
        {
            _validationMessage = "Slug is required";

            return;
        }

        if (Value.Length < MinLength)
        {
            _validationMessage = $"Slug must be at least {MinLength} characters";

            return;
        }

        if (Value.Length > MaxLength)
        {
            _validationMessage = $"Slug must be at most {MaxLength} characters";

            return;
        }

        // Check reserved slugs
        if (ReservedSlugs.Contains(Value, StringComparer.OrdinalIgnoreCase))
        {
            _validationMessage = "This slug is reserved and cannot be used";

            return;
        }

        // Check availability
        if (CheckAvailability != null)
        {
            // Only a false result from the callback fails this check; exceptions from it are not
            // caught here.
            var isAvailable = await CheckAvailability(Value);

            if (!isAvailable)
            {
                _validationMessage = "This slug is already in use";
            }
        }
    }

    /// <summary>
    /// Joins BaseUrl and Value with one slash between them unless BaseUrl is empty: "/blog" and
    /// "my-post" give "/blog/my-post", "/blog/" gives the same, and no BaseUrl gives just
    /// "my-post".
    /// </summary>
    private string GetPreviewUrl()
    {
        var baseUrl = BaseUrl ?? "";

        if (!baseUrl.EndsWith("/") && !string.IsNullOrEmpty(baseUrl))
        {
            baseUrl += "/";
        }

        return baseUrl + Value;
    }
}
