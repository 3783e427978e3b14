/*
 * Shows a list of removable tags followed by a text field. Typing a delimiter key, entering
 * comma-separated text, or leaving the field turns the pending text into tags through AddTag,
 * which applies the MaxTags and duplicate rules. _inputValue holds the pending text between
 * events, and Backspace on an empty field removes the last tag. Tags is changed in place and the
 * same list is passed to TagsChanged. Once MaxTags is reached the text field is no longer
 * rendered, and a counter shows the count against the limit.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using ValdeRa.VelneNix.Components.Common;

namespace ValdeRa.VelneNix.Components.Forms;

/// <summary>
/// Tag/chip input component for multiple values.
/// </summary>
public class SbTagInput : ComponentBase
{
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;

    private ElementReference _containerRef;
    private ElementReference _inputRef;
    /// <summary>
    /// Text typed but not yet turned into a tag; it is cleared each time a tag is taken from it.
    /// </summary>
    private string _inputValue = "";

    [Parameter]
    public List<string> Tags { get; set; } = new();

    [Parameter]
    public EventCallback<List<string>> TagsChanged { get; set; }

    [Parameter]
    public int? MaxTags { get; set; }

    [Parameter]
    public bool AllowDuplicates { get; set; }

    [Parameter]
    public string? Placeholder { get; set; } = "Add tag...";

    [Parameter]
    public bool Disabled { get; set; }

    [Parameter]
    public bool ReadOnly { get; set; }

    [Parameter]
    public string[] Delimiters { get; set; } = ["Enter", "Tab", ","];

    [Parameter]
    public string? Id { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public string? Style { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", $"sb-tag-input {(Disabled ? "sb-tag-input--disabled" : "")} {Class}");
        builder.AddAttribute(2, "style", Style);
        builder.AddElementReferenceCapture(3, value => _containerRef = value);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "sb-tag-input__container");
        // Clicking anywhere in the container focuses the text field, so the whole box acts like
        // one input.
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, FocusInput));

        foreach (var tag in Tags)
        {
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "sb-tag-input__tag");

            builder.OpenElement(9, "span");
            builder.AddAttribute(10, "class", "sb-tag-input__tag-text");
            builder.AddContent(11, tag);
            builder.CloseElement();

            if (!Disabled && !ReadOnly)
            {
                builder.OpenElement(12, "button");
                builder.AddAttribute(13, "type", "button");
                builder.AddAttribute(14, "class", "sb-tag-input__tag-remove");
                // Each button captures its own tag string, so the click removes that value.
                builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveTag(tag)));
                // Stops the click from reaching the container, whose handler would otherwise also
                // run FocusInput.
                builder.AddEventStopPropagationAttribute(16, "onclick", true);
                builder.AddAttribute(17, "aria-label", "Remove " + tag);
                builder.OpenComponent<SbIcon>(18);
                builder.AddComponentParameter(19, "Name", "x");
                builder.AddComponentParameter(20, "Size", SbSize.Sm);
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        if (!Disabled && !ReadOnly)
        {
            // With MaxTags 3 and three tags the field disappears, so no more text can be entered
            // until a tag is removed.
            if (!MaxTags.HasValue || Tags.Count < MaxTags.Value)
            {
                builder.OpenElement(21, "input");
                builder.AddAttribute(22, "type", "text");
                builder.AddAttribute(23, "class", "sb-tag-input__input");
                builder.AddAttribute(24, "id", Id);
                builder.AddAttribute(25, "value", _inputValue);
                builder.AddAttribute(26, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInput));
                builder.AddAttribute(27, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
                builder.AddAttribute(28, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnBlur));
                // The placeholder shows only while the list is empty.
                builder.AddAttribute(29, "placeholder", Tags.Any() ? "" : Placeholder);
                builder.AddAttribute(30, "disabled", Disabled);
                builder.AddAttribute(31, "readonly", ReadOnly);
                builder.AddElementReferenceCapture(32, value => _inputRef = value);
                builder.CloseElement();
            }
        }

        builder.CloseElement();

        // The counter reads, for example, "2 / 5", and is shown only when a limit is set.
        if (MaxTags.HasValue)
        {
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "sb-tag-input__counter");
            builder.AddContent(35, Tags.Count);
            builder.AddContent(36, " / ");
            builder.AddContent(37, MaxTags);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private async Task OnInput(ChangeEventArgs e)
    {
        var value = e.Value?.ToString() ?? "";

        // Handle delimiters (pasted text might contain them); a comma splits only when it is one
        // of the Delimiters.
        if (Delimiters.Contains(",") && value.Contains(','))
        {
            var parts = value.Split(',');

            foreach (var part in parts)
            {
                var trimmed = part.Trim();

                if (!string.IsNullOrEmpty(trimmed))
                {
                    await AddTag(trimmed);
                }
            }

            _inputValue = "";
        }
        else
        {
            _inputValue = value;
        }
    }

    private async Task OnKeyDown(KeyboardEventArgs e)
    {
        // e.Key is compared with the Delimiters entries exactly as given, such as "Enter" or
        // "Tab"; whitespace-only text is not added and stays in the field.
        if (Delimiters.Contains(e.Key) && !string.IsNullOrWhiteSpace(_inputValue))
        {
            await AddTag(_inputValue.Trim());
            _inputValue = "";
        }
        else if (e.Key == "Backspace" && string.IsNullOrEmpty(_inputValue) && Tags.Any())
        {
            // Remove last tag when backspace pressed on empty input
            await RemoveTag(Tags.Last());
        }
    }

    private async Task OnBlur()
    {
        // Add tag on blur if there's a value
        if (!string.IsNullOrWhiteSpace(_inputValue))
        {
            await AddTag(_inputValue.Trim());
            _inputValue = "";
        }
    }

    /// <summary>
    /// Rejected tags return silently, with no message. The duplicate check ignores case, so "Red"
    /// is refused when "red" exists.
    /// </summary>
    private async Task AddTag(string tag)
    {
        if (string.IsNullOrWhiteSpace(tag))
        {
            return;
        }

        // Check max tags
        if (MaxTags.HasValue && Tags.Count >= MaxTags.Value)
        {
            return;
        }

        // Check duplicates
        if (!AllowDuplicates && Tags.Contains(tag, StringComparer.OrdinalIgnoreCase))
        {
            return;
        }

        // The list is changed in place, so the parent's list holds the new tag even before
        // TagsChanged runs.
        Tags.Add(tag);
        await TagsChanged.InvokeAsync(Tags);
        // Requests a render so the counter, placeholder and field visibility reflect the new
        // count.
        StateHasChanged();
    }

    /// <summary>
    /// List.Remove deletes the first entry equal to the tag under ordinal, case-sensitive
    /// comparison, so with duplicates allowed the earliest copy goes.
    /// </summary>
    private async Task RemoveTag(string tag)
    {
        Tags.Remove(tag);
        await TagsChanged.InvokeAsync(Tags);
    }

    /// <summary>
    /// Uses the same conditions as the field's rendering, so _inputRef is used only when the input
    /// element exists.
    /// </summary>
    private async Task FocusInput()
    {
        if (!Disabled && !ReadOnly)
        {
            if (!MaxTags.HasValue || Tags.Count < MaxTags.Value)
            {
                try
                {
                    await _inputRef.FocusAsync();
                }
                catch
                {
                    // Ignore focus errors
                }
            }
        }
    }
}
