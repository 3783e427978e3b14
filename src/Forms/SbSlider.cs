/*
 * Renders a slider whose fill width and thumb position are the value's percentage of the range
 * from Min to Max. All arithmetic runs in double, and results are converted back to TNumber. After
 * the first render a JavaScript drag handler is installed on the track and given this component's
 * reference, and OnSliderMove is the invokable entry point for raw values. Drag and keyboard
 * changes pass through the same snap-then-clamp rule before ValueChanged is raised. Disposal runs
 * the returned JavaScript cleanup function and releases the .NET reference.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Globalization;

namespace ValdeRa.VelneNix.Components.Forms
{
    /// <summary>
    /// A range slider component with RTL (right-to-left) drag support.
    /// In RTL mode the visual fill starts from the right and dragging works in reverse.
    /// Uses Pointer Events API for touch/mouse/stylus support.
    /// </summary>
    /// <typeparam name="TNumber">Numeric type: int, float, double, or decimal.</typeparam>
    public class SbSlider<TNumber> : ComponentBase, IAsyncDisposable where TNumber : struct, IComparable<TNumber>
    {
        /// <summary>
        /// Used only for the drag setup after the first render.
        /// </summary>
        [Inject] private IJSRuntime JSRuntime { get; set; } = default!;

        // ─── STATE ───────────────────────────────────────────────────────────
        /// <summary>The current slider value.</summary>
        [Parameter] public TNumber? Value { get; set; }
        /// <summary>
        /// Raised by drag and keyboard changes; the component never assigns Value, so the parent
        /// must pass it back.
        /// </summary>
        [Parameter] public EventCallback<TNumber?> ValueChanged { get; set; }

        /// <summary>Minimum possible value (inclusive).</summary>
        [Parameter] public TNumber Min { get; set; }

        /// <summary>Maximum possible value (inclusive).</summary>
        [Parameter] public TNumber Max { get; set; }

        /// <summary>Step increment. Defaults to 1.</summary>
        [Parameter] public TNumber? Step { get; set; }

        /// <summary>Disables the slider when true.</summary>
        [Parameter] public bool Disabled { get; set; }

        // ─── VISUAL ──────────────────────────────────────────────────────────
        [Parameter] public string? Id { get; set; }
        [Parameter] public string? Class { get; set; }
        [Parameter] public string? Style { get; set; }
        /// <summary>
        /// Defaults to true, so the formatted value label appears unless it is turned off.
        /// </summary>
        [Parameter] public bool ShowValue { get; set; } = true;

        // ─── COMPUTED ────────────────────────────────────────────────────────
        private string CssClass
        {
            get
            {
                // Class is added only when not blank; Disabled with Class "wide" gives "sb-slider
                // sb-slider--disabled wide".
                var classes = new List<string> { "sb-slider" };
                if (Disabled) classes.Add("sb-slider--disabled");
                if (!string.IsNullOrWhiteSpace(Class)) classes.Add(Class);
                return string.Join(" ", classes);
            }
        }

        private double MinDouble => ToDouble(Min);
        private double MaxDouble => ToDouble(Max);
        /// <summary>
        /// A null Value is drawn at Min, while FormatValue shows an empty label for it.
        /// </summary>
        private double CurrentValueDouble => Value.HasValue ? ToDouble(Value.Value) : MinDouble;
        /// <summary>
        /// With a null Step, keyboard moves use 1, and neither path snaps.
        /// </summary>
        private double StepDouble => Step.HasValue ? ToDouble(Step.Value) : 1.0;

        private double FillPercentage
        {
            get
            {
                // Example: Min 10, Max 50 and Value 20 give (20-10)/40*100 = 25; a zero range
                // returns 0 instead of dividing by zero.
                double range = MaxDouble - MinDouble;
                if (range == 0) return 0;
                return (CurrentValueDouble - MinDouble) / range * 100.0;
            }
        }

        /// <summary>
        /// Invariant culture keeps a dot as the decimal separator in the CSS under every UI
        /// culture, and G17 keeps the full double precision.
        /// </summary>
        private string FillPercentageCss => FillPercentage.ToString("G17", CultureInfo.InvariantCulture);

        // ─── DRAG STATE ─────────────────────────────────────────────────────
        /// <summary>Detects current RTL direction via CultureInfo at render/init time.</summary>
        private readonly bool _isRtl = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft;
        /// <summary>
        /// Assigned when the track container renders, which is why the drag setup waits for
        /// OnAfterRenderAsync.
        /// </summary>
        private ElementReference _trackRef;
        private DotNetObjectReference<SbSlider<TNumber>>? _dotNetRef;
        /// <summary>
        /// The JavaScript function object returned by initDrag, kept so that disposal can remove
        /// the listeners.
        /// </summary>
        private IJSObjectReference? _cleanupFunction;

        // ─── LIFECYCLE ───────────────────────────────────────────────────────

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", CssClass);
            builder.AddAttribute(2, "style", Style);
            // The direction is fixed from the UI culture when the component is constructed; later
            // culture changes do not update it.
            builder.AddAttribute(3, "dir", _isRtl ? "rtl" : "ltr");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "sb-slider__track-container");
            builder.AddElementReferenceCapture(6, element => _trackRef = element);
            builder.AddMarkupContent(7, "<div class=\"sb-slider__track\"></div>");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "sb-slider__fill");
            // The fill and the thumb share the same percentage string.
            builder.AddAttribute(10, "style", "width: " + FillPercentageCss + "%;");
            builder.CloseElement();

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "sb-slider__thumb");
            builder.AddAttribute(13, "id", Id);
            // inset-inline-start measures from the left in ltr and from the right in rtl, so the
            // thumb follows the dir attribute.
            builder.AddAttribute(14, "style", "inset-inline-start: " + FillPercentageCss + "%;");
            // tabindex 0 makes the thumb focusable, so HandleKeyDown receives key presses.
            builder.AddAttribute(15, "tabindex", "0");
            builder.AddAttribute(16, "role", "slider");
            builder.AddAttribute(17, "aria-valuenow", CurrentValueDouble);
            builder.AddAttribute(18, "aria-valuemin", MinDouble);
            builder.AddAttribute(19, "aria-valuemax", MaxDouble);
            builder.AddAttribute(20, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
            builder.CloseElement();

            builder.CloseElement();

            if (ShowValue)
            {
                builder.OpenElement(21, "span");
                builder.AddAttribute(22, "class", "sb-slider__value");
                builder.AddContent(23, FormatValue(Value));
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        private async Task HandleTrackClick(MouseEventArgs args)
        {
            if (Disabled) return;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Drag is set up only once, and only if the slider is enabled at that moment; Min, Max
            // and the RTL flag are passed with the values they have then.
            if (firstRender && !Disabled)
            {
                // Create a DotNetObjectReference so JS can call back
                _dotNetRef = DotNetObjectReference.Create(this);

                // Initialize pointer-event-based drag: pass ref, RTL flag, and .NET callback
                _cleanupFunction = await JSRuntime.InvokeAsync<IJSObjectReference>(
                    "VelneNix.slider.initDrag",
                    _trackRef,
                    _dotNetRef,
                    MinDouble,
                    MaxDouble,
                    _isRtl);
            }
        }

        /// <summary>Called from JavaScript during pointer drag.</summary>
        [JSInvokable]
        public async Task OnSliderMove(double rawValue)
        {
            // Ignores callbacks that arrive while Disabled.
            if (Disabled) return;

            double step = StepDouble;
            double newValue = rawValue;

            // Snap to nearest step
            if (Step.HasValue)
            {
                // Example: Min 0, Step 5 and raw 12.6 give round(2.52)=3, so 15. Math.Round sends
                // midpoints to the even number, so raw 12.5 gives 2.5, rounded to 2, so 10.
                newValue = Math.Round((newValue - MinDouble) / step) * step + MinDouble;
            }

            // Clamping follows snapping, keeping the result within Min and Max.
            newValue = Math.Max(MinDouble, Math.Min(MaxDouble, newValue));
            await ValueChanged.InvokeAsync(FromDouble(newValue));
        }

        // ─── KEYBOARD ────────────────────────────────────────────────────────

        private async Task HandleKeyDown(KeyboardEventArgs args)
        {
            if (Disabled) return;

            double step = StepDouble;
            double current = CurrentValueDouble;
            double newValue = current;

            // Right and Up add one step, Left and Down subtract one, and Home and End jump to the
            // ends. Without Step, a value of 3 with ArrowUp gives 4.
            switch (args.Key)
            {
                case "ArrowRight":
                case "ArrowUp":
                    newValue = current + step;
                    break;
                case "ArrowLeft":
                case "ArrowDown":
                    newValue = current - step;
                    break;
                case "Home":
                    newValue = MinDouble;
                    break;
                case "End":
                    newValue = MaxDouble;
                    break;
                default:
                    // Any other key returns without raising ValueChanged.
                    return;
            }

            // Snap to step. Example: Min 0, Max 12, Step 5 with End gives round(2.4)*5=10, not 12.
            if (Step.HasValue)
                newValue = Math.Round((newValue - MinDouble) / step) * step + MinDouble;

            // Clamping comes after snapping, as in OnSliderMove, so a value rounded up past Max
            // (Max 13, Step 5, End gives 15) falls back to Max.
            newValue = Math.Max(MinDouble, Math.Min(MaxDouble, newValue));

            await ValueChanged.InvokeAsync(FromDouble(newValue));
        }

        // ─── CONVERSIONS ─────────────────────────────────────────────────────

        private static double ToDouble(TNumber value) => Convert.ToDouble(value);

        private static TNumber FromDouble(double value)
        {
            var type = typeof(TNumber);
            // Integer types take the nearest whole number, since without Step a drag reports
            // fractional values.
            if (type == typeof(int)) return (TNumber)(object)(int)Math.Round(value);
            // Midpoints go to the even integer here too, so 2.5 becomes 2.
            if (type == typeof(long)) return (TNumber)(object)(long)Math.Round(value);
            // Narrowing to float can drop precision beyond float's range of digits.
            if (type == typeof(float)) return (TNumber)(object)(float)value;
            if (type == typeof(double)) return (TNumber)(object)value;
            if (type == typeof(decimal)) return (TNumber)(object)(decimal)value;
            // Reached only for types not listed above; unboxing the boxed double as such a type
            // throws InvalidCastException.
            return (TNumber)(object)value;
        }

        private string FormatValue(TNumber? value)
        {
            // A null value gives an empty label.
            if (!value.HasValue) return "";
            double dVal = ToDouble(value.Value);
            var type = typeof(TNumber);
            // Whole-number types print without decimals. Other types show up to two decimals, so
            // 3.14159 gives "3.14" and 2.0 gives "2", with the separator of the current culture.
            if (type == typeof(int) || type == typeof(long)) return dVal.ToString("0");
            return dVal.ToString("0.##");
        }

        // ─── DISPOSE ─────────────────────────────────────────────────────────

        public async ValueTask DisposeAsync()
        {
            // Null when drag was never set up, for example when the slider was disabled on first
            // render.
            if (_cleanupFunction is not null)
            {
                // A failure in the cleanup call or in disposal, such as a JavaScript runtime that
                // is already gone, is ignored, so the .NET reference below is still released.
                try
                {
                    // Invoke the cleanup function to remove event listeners
                    await _cleanupFunction.InvokeVoidAsync("apply"); // calls the returned cleanup function
                    // Releases the JavaScript object reference after the cleanup has run.
                    await _cleanupFunction.DisposeAsync();
                }
                catch { }
            }
            // Releases the reference handed to JavaScript; it is null when drag was never set up.
            _dotNetRef?.Dispose();
        }
    }
}
