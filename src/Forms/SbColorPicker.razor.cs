/*
 * Renders a color picker with a trigger that shows the current Value and an optional clear button.
 * While open, a dropdown offers preset swatches, a native color input, a hex text box, an optional
 * opacity slider, and Cancel and Apply buttons. All edits go into the private draft fields
 * _tempValue and _opacity. Only Apply reports the draft to the parent through ValueChanged, and
 * Clear reports null. ParseValue reloads the draft from Value on each parameter set, toggle and
 * cancel. Opening registers a JS click-away listener on the root element and asks JS whether to
 * flip the dropdown upward.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using ValdeRa.VelneNix.Localization;
using ValdeRa.VelneNix.Components.Actions;
using ValdeRa.VelneNix.Components.Common;

namespace ValdeRa.VelneNix.Components.Forms;

/// <summary>
/// مُنتقي ألوان مع ألوان مسبقة وإدخال لون مخصص وشفافية اختيارية.
/// </summary>
public class SbColorPicker : ComponentBase, IDisposable
{
    [Inject] private IStringLocalizer<VelneNixResource> L { get; set; } = default!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    
    /// <summary>
    /// Draft opacity as a percentage. The slider limits it to 0 to 100, and it defaults to 100.
    /// Apply combines it with the color only when ShowOpacity is true.
    /// </summary>
    private int _opacity = 100;
    /// <summary>
    /// قيمة اللون المختار (بتنسيق hex مثل #FF0000 أو #FF0000FF مع الشفافية).
    /// </summary>
    [Parameter]
    public string? Value { get; set; }
    
    /// <summary>
    /// الأحداث الخاصة بتغيير قيمة اللون، يتيح الربط الثنائي الاتجاه.
    /// </summary>
    [Parameter]
    public EventCallback<string?> ValueChanged { get; set; }
    
    /// <summary>
    /// لوحة ألوان مسبقة تعرض كخيارات سريعة للاختيار.
    /// </summary>
    [Parameter]
    public string[] Presets { get; set; } = new[]
    {
        "#ef4444", "#f97316", "#f59e0b", "#eab308", "#84cc16",
        "#22c55e", "#10b981", "#14b8a6", "#06b6d4", "#0ea5e9",
        "#3b82f6", "#6366f1", "#8b5cf6", "#a855f7", "#d946ef",
        "#ec4899", "#f43f5e", "#000000", "#6b7280", "#ffffff"
    };
    
    /// <summary>
    /// عرض خيارات الألوان السريعة المحددة مسبقاً.
    /// </summary>
    [Parameter]
    public bool ShowPresets { get; set; } = true;
    
    /// <summary>
    /// السماح بتسجيل قيمة شفافية (قناة ألفا) في اللون.
    /// </summary>
    [Parameter]
    public bool ShowOpacity { get; set; }
    
    /// <summary>
    /// عرض زر لمسح اللون المختار.
    /// </summary>
    [Parameter]
    public bool Clearable { get; set; } = true;

    /// <summary>
    /// النص التوضيحي الذي يظهر عند عدم اختيار قيمة.
    /// </summary>
    [Parameter]
    public string? Placeholder { get; set; }

    /// <summary>
    /// تعطيل العنصر، يمنع تفاعل المستخدم.
    /// </summary>
    [Parameter]
    public bool Disabled { get; set; }
    
    /// <summary>
    /// معرف HTML فريد للعنصر.
    /// </summary>
    [Parameter]
    public string? Id { get; set; }

    /// <summary>
    /// نص التسمية (Label) المعروض مع عنصر التحكم.
    /// </summary>
    [Parameter]
    public string? Label { get; set; }

    /// <summary>
    /// يشير إلى أن الحقل مطلوب (يعرض علامة * بجانب التسمية).
    /// </summary>
    [Parameter]
    public bool Required { get; set; }
    
    /// <summary>
    /// فئات CSS مخصصة إضافية لتطبيقها على العنصر الجذري.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }
    
    /// <summary>
    /// أنماط CSS مضمنة إضافية لتطبيقها على العنصر الجذري.
    /// </summary>
    [Parameter]
    public string? Style { get; set; }

    /// <summary>
    /// Filled during render by the capture on the root div, so it is set before any click can reach
    /// Toggle. The same reference keys both the click-away registration and the flip check.
    /// </summary>
    private ElementReference _anchorRef;
    /// <summary>
    /// Created on the first open and reused for every later open. Dispose releases it.
    /// </summary>
    private DotNetObjectReference<SbColorPicker>? _dotNetRef;
    private bool _isOpen;
    /// <summary>
    /// Draft color shared by the presets, the native input and the hex box. Writing it never
    /// notifies the parent, so nothing is committed until Apply.
    /// </summary>
    private string? _tempValue;
    /// <summary>
    /// Set by JS on each open and read by DropdownClass to pick the flip-up class.
    /// </summary>
    private bool _shouldFlip;

    private string DropdownClass => _shouldFlip
        ? "sb-colorpicker__dropdown sb-colorpicker__dropdown--flip-up"
        : "sb-colorpicker__dropdown";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // When Class is null, the concatenation just leaves a trailing space.
        builder.AddAttribute(1, "class", "sb-colorpicker " + Class);
        builder.AddAttribute(2, "style", Style);
        builder.AddElementReferenceCapture(3, value => _anchorRef = value);

        if (!string.IsNullOrEmpty(Label))
        {
            builder.OpenElement(4, "label");
            builder.AddAttribute(5, "class", "sb-colorpicker__label");
            builder.AddAttribute(6, "for", Id);
            builder.AddContent(7, Label);
            if (Required)
            {
                builder.AddMarkupContent(8, "<span class=\"sb-colorpicker__required\" aria-hidden=\"true\">*</span>");
            }
            builder.CloseElement();
        }

        // Trigger
        builder.OpenElement(9, "div");
        // Disabled here only adds a style class; Toggle itself returns early when Disabled.
        builder.AddAttribute(10, "class", "sb-colorpicker__trigger " + (Disabled ? "sb-colorpicker__trigger--disabled" : ""));
        builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Toggle));

        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "class", "sb-colorpicker__preview");
        // With no Value, the preview falls back to white.
        builder.AddAttribute(14, "style", "background-color: " + (Value ?? "#ffffff"));
        builder.CloseElement();

        builder.AddMarkupContent(15, "\n        ");

        builder.OpenElement(16, "span");
        builder.AddAttribute(17, "class", "sb-colorpicker__value");
        // The shown text falls back in order: Value, then Placeholder, then the localized default.
        builder.AddContent(18, Value ?? Placeholder ?? L["SelectColor_Placeholder"].Value);
        builder.CloseElement();

        // The clear button appears only when clearing is allowed, a value exists and the picker is
        // enabled.
        if (Clearable && !string.IsNullOrEmpty(Value) && !Disabled)
        {
            builder.OpenElement(19, "button");
            builder.AddAttribute(20, "type", "button");
            builder.AddAttribute(21, "class", "sb-colorpicker__clear");
            builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Clear));
            // Stops the click from also reaching the trigger's onclick, which would toggle the
            // dropdown.
            builder.AddEventStopPropagationAttribute(23, "onclick", true);
            builder.AddAttribute(24, "aria-label", L["ClearColor"].Value);
            builder.OpenComponent<SbIcon>(25);
            builder.AddComponentParameter(26, "Name", "x");
            builder.AddComponentParameter(27, "Size", SbSize.Sm);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();

        // Dropdown
        if (_isOpen)
        {
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", DropdownClass);

            // An empty Presets array hides the swatch row even when ShowPresets is true.
            if (ShowPresets && Presets.Any())
            {
                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "sb-colorpicker__presets");
                foreach (var color in Presets)
                {
                    builder.OpenElement(32, "button");
                    builder.AddAttribute(33, "type", "button");
                    // An exact string comparison, so "#EF4444" or a value with an alpha suffix
                    // will not mark "#ef4444" as selected.
                    builder.AddAttribute(34, "class", "sb-colorpicker__preset " + (color == Value ? "sb-colorpicker__preset--selected" : ""));
                    builder.AddAttribute(35, "style", "background-color: " + color);
                    // Each foreach iteration has its own color variable, so each button selects
                    // its own swatch.
                    builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectColor(color)));
                    builder.AddAttribute(37, "title", color);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "sb-colorpicker__custom");

            builder.OpenElement(40, "label");
            builder.AddAttribute(41, "class", "sb-colorpicker__label");
            builder.AddContent(42, L["CustomColor"].Value);
            builder.CloseElement();

            builder.AddMarkupContent(43, "\n                ");

            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "sb-colorpicker__input-row");

            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "sb-colorpicker__native-wrapper");
            builder.AddAttribute(48, "style", "background-color: " + (_tempValue ?? "#ffffff"));
            builder.OpenElement(49, "input");
            builder.AddAttribute(50, "type", "color");
            builder.AddAttribute(51, "class", "sb-colorpicker__native");
            // With no draft, the native input shows white; it reports its choice back as a hex
            // string.
            builder.AddAttribute(52, "value", _tempValue ?? "#ffffff");
            builder.AddAttribute(53, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnNativeColorChange));
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(54, "\n                    ");

            builder.OpenElement(55, "input");
            builder.AddAttribute(56, "type", "text");
            builder.AddAttribute(57, "class", "sb-colorpicker__hex");
            builder.AddAttribute(58, "value", _tempValue);
            builder.AddAttribute(59, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnHexInput));
            builder.AddAttribute(60, "placeholder", "#000000");
            // Limits typing to the "#rrggbb" length, so an alpha suffix cannot be typed here.
            builder.AddAttribute(61, "maxlength", "7");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            if (ShowOpacity)
            {
                builder.OpenElement(62, "div");
                builder.AddAttribute(63, "class", "sb-colorpicker__opacity");

                builder.OpenElement(64, "label");
                builder.AddAttribute(65, "class", "sb-colorpicker__label");
                // The localized label is formatted with the current percentage.
                builder.AddContent(66, L["Opacity", _opacity].Value);
                builder.CloseElement();

                builder.AddMarkupContent(67, "\n                    ");

                builder.OpenElement(68, "input");
                builder.AddAttribute(69, "type", "range");
                builder.AddAttribute(70, "class", "sb-colorpicker__opacity-slider");
                builder.AddAttribute(71, "min", "0");
                builder.AddAttribute(72, "max", "100");
                builder.AddAttribute(73, "value", _opacity);
                builder.AddAttribute(74, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnOpacityChange));
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.OpenElement(75, "div");
            builder.AddAttribute(76, "class", "sb-colorpicker__footer");

            builder.OpenComponent<SbButton>(77);
            builder.AddComponentParameter(78, "Variant", SbButtonVariant.Outline);
            builder.AddComponentParameter(79, "Size", SbSize.Sm);
            builder.AddComponentParameter(80, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            // The fragment has its own builder, so sequence 82 numbers content inside the button,
            // not in this tree.
            builder.AddComponentParameter(81, "ChildContent", (RenderFragment)(content => content.AddContent(82, L["Cancel"].Value)));
            builder.CloseComponent();

            builder.AddMarkupContent(83, "\n                ");

            builder.OpenComponent<SbButton>(84);
            builder.AddComponentParameter(85, "Variant", SbButtonVariant.Solid);
            builder.AddComponentParameter(86, "Size", SbSize.Sm);
            builder.AddComponentParameter(87, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Apply));
            builder.AddComponentParameter(88, "ChildContent", (RenderFragment)(content => content.AddContent(89, L["Apply"].Value)));
            builder.CloseComponent();

            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // Runs whenever the parent supplies parameters again. Any unapplied draft edits are
        // replaced by the committed Value.
        ParseValue(Value);
    }

    private async Task Toggle()
    {
        if (Disabled) return;
        _isOpen = !_isOpen;
        // Reloads the draft on both open and close, so reopening always starts from the committed
        // Value.
        ParseValue(Value);

        if (_isOpen)
        {
            _dotNetRef ??= DotNetObjectReference.Create(this);
            // The click-away listener must exist before the flip check, and it calls back
            // OnClickAway through _dotNetRef, which serves every open and lives until Dispose.
            await JSRuntime.InvokeVoidAsync("VelneNix.clickAway.register", _anchorRef, _dotNetRef, "OnClickAway");

            // Check if dropdown should open upward
            _shouldFlip = await JSRuntime.InvokeAsync<bool>(
                "VelneNix.select.shouldFlipUp",
                _anchorRef, 350); // Estimated dropdown height

            // Renders again so the flip class from the awaited JS answer takes effect.
            StateHasChanged();
        }
        else
        {
            // Closing through the trigger removes the listener right away.
            await JSRuntime.InvokeVoidAsync("VelneNix.clickAway.unregister", _anchorRef);
        }
    }

    private void SelectColor(string color)
    {
        // Picking a swatch only changes the draft; Apply commits it.
        _tempValue = color;
    }

    private void OnNativeColorChange(ChangeEventArgs e)
    {
        _tempValue = e.Value?.ToString();
    }

    private void OnHexInput(ChangeEventArgs e)
    {
        var hex = e.Value?.ToString() ?? "";
        // A missing "#" is added, so "ff0000" becomes "#ff0000" and empty input becomes "#". The
        // digits themselves are not checked.
        if (!hex.StartsWith("#")) hex = "#" + hex;
        _tempValue = hex;
    }

    private void OnOpacityChange(ChangeEventArgs e)
    {
        // Input that does not parse as an integer keeps the previous opacity.
        if (int.TryParse(e.Value?.ToString(), out var opacity))
        {
            _opacity = opacity;
        }
    }

    private async Task Apply()
    {
        var finalValue = _tempValue;

        if (ShowOpacity && !string.IsNullOrEmpty(finalValue))
        {
            if (_opacity >= 0 && _opacity <= 100)
            {
                // Expands the short form, so "#f0a" becomes "#ff00aa" before the alpha is added.
                if (finalValue.Length == 4)
                {
                    finalValue = $"#{finalValue[1]}{finalValue[1]}{finalValue[2]}{finalValue[2]}{finalValue[3]}{finalValue[3]}";
                }
                if (finalValue.Length == 7 && finalValue.StartsWith("#"))
                {
                    // For example, 50 gives 127.5. Math.Round rounds this to the even 128, which
                    // "X2" writes as "80", so "#ff0000" becomes "#ff000080". An opacity of 100
                    // still appends "FF".
                    int alpha = (int)Math.Round(_opacity * 255 / 100.0);
                    finalValue += alpha.ToString("X2");
                }
            }
        }

        // The draft is sent even when it is null, with the alpha only when ShowOpacity applied.
        // The dropdown closes after the callback returns.
        await ValueChanged.InvokeAsync(finalValue);
        _isOpen = false;
        await JSRuntime.InvokeVoidAsync("VelneNix.clickAway.unregister", _anchorRef);
    }

    private void ParseValue(string? value)
    {
        if (string.IsNullOrEmpty(value))
        {
            // A null or empty Value clears the draft and resets opacity to fully opaque.
            _tempValue = null;
            _opacity = 100;
            return;
        }

        // Only a nine-character "#rrggbbaa" is split, and only when ShowOpacity is on; for example
        // "80" gives 128 × 100 / 255, which rounds to 50.
        if (value.Length == 9 && value.StartsWith("#") && ShowOpacity)
        {
            // The first seven characters are the color passed to the inputs, and the last two are
            // parsed as hex alpha.
            _tempValue = value.Substring(0, 7);
            if (int.TryParse(value.Substring(7, 2), System.Globalization.NumberStyles.HexNumber, null, out var opacity))
            {
                _opacity = (int)Math.Round(opacity * 100 / 255.0);
            }
        }
        else
        {
            // Any other value is kept whole as the draft. With ShowOpacity off, a nine-character
            // value keeps its alpha in the draft.
            _tempValue = value;
            if (ShowOpacity && value.Length <= 7)
            {
                // Opacity resets only for short values while ShowOpacity is on. Otherwise the
                // previous percentage stays.
                _opacity = 100;
            }
        }
    }

    private async Task Cancel()
    {
        // Reparsing Value throws away every draft edit before closing.
        ParseValue(Value);
        _isOpen = false;
        await JSRuntime.InvokeVoidAsync("VelneNix.clickAway.unregister", _anchorRef);
    }

    private async Task Clear()
    {
        // Only raises null. The draft resets when the parent passes the null back through
        // OnParametersSet, and the dropdown's open state is left as it is.
        await ValueChanged.InvokeAsync(null);
    }

    [JSInvokable]
    public async Task OnClickAway()
    {
        // Closing here leaves the JS registration in place until the next open or Dispose; this
        // callback arrives from JS, so the render is marshalled through InvokeAsync.
        if (_isOpen)
        {
            _isOpen = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    public void Dispose()
    {
        // The JS registration, which a click-away close leaves in place, goes with the component.
        if (_dotNetRef != null) _ = JSRuntime.InvokeVoidAsync("VelneNix.clickAway.unregister", _anchorRef);
        // The object reference is released after the unregister call. That call is not awaited, so
        // Dispose stays synchronous.
        _dotNetRef?.Dispose();
    }
}
