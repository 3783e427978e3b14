using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using ValdeRa.VelneNix.Components.Common;

namespace ValdeRa.VelneNix.Components.Forms;

/// <summary>
/// مربع اختيار حر الشكل يستخدم HTML input checkbox مع أيقونة كأداة عرض.
/// يدعم حالات التحديد الجزئي (indeterminate)، مع إمكانية الوصول (ARIA).
/// </summary>
public class SbCheckbox : ComponentBase
{
    /// <summary>
    /// القيمة المنطقية (true/false) للعنصر.
    /// </summary>
    [Parameter]
    public bool Value { get; set; }

    /// <summary>
    /// حدث يُطلق عند تغيير قيمة العنصر.
    /// يسمح بالربط ثنائي الاتجاه باستخدام @bind-Value.
    /// </summary>
    [Parameter]
    public EventCallback<bool> ValueChanged { get; set; }

    /// <summary>
    /// حالة انتقالية يمثلها أيقونة الطرح.
    /// يستخدم عندما تكون بعض العناصر محددة والبعض الأخر لا.
    /// </summary>
    [Parameter]
    public bool Indeterminate { get; set; }

    /// <summary>
    /// نص التسمية المعروض بجانب مربع الاختيار.
    /// </summary>
    [Parameter]
    public string? Label { get; set; }

    /// <summary>
    /// لون العنصر (Primary, Secondary, Success, إلخ).
    /// </summary>
    [Parameter]
    public SbColor Color { get; set; } = SbColor.Primary;

    /// <summary>
    /// تعطيل العنصر، يمنع تفاعل المستخدم.
    /// </summary>
    [Parameter]
    public bool Disabled { get; set; }

    /// <summary>
    /// محتوى مخصص يعرض بدلاً من نص التسمية.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }
    
    /// <summary>
    /// معرف العنصر الفريد المستخدم في شجرة DOM، يستخدم إذا توفر.
    /// </summary>
    [Parameter]
    public string? Id { get; set; }
    
    /// <summary>
    /// فئات CSS مخصصة إضافية لتطبيقها على العنصر الجذري.
    /// تضاف إلى فئات الأساس الافتراضية للعنصر.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }
    
    /// <summary>
    /// سمات مخصصة إضافية يتم التقاطها وتمريرها.
    /// مفيدة لإضافة سمات HTML مخصصة لا تلتقطها المعاملات المحددة.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }
    
    /// <summary>
    /// أنماط CSS مضمنة إضافية لتطبيقها على العنصر الجذري.
    /// تضاف إلى الأنماط الأساسية الافتراضية.
    /// </summary>
    [Parameter]
    public string? Style { get; set; }

    /// <summary>
    /// Builds the root class list in a fixed order: base, colour, state flags, then any caller
    /// classes.
    /// </summary>
    private string CssClass
    {
        get
        {
            var classes = new List<string> { "sb-checkbox" };

            // The colour modifier comes from the enum name, lower-cased, for example
            // SbColor.Primary gives "sb-checkbox--primary".
            classes.Add($"sb-checkbox--{Color.ToString().ToLowerInvariant()}");

            if (Value) classes.Add("sb-checkbox--checked");
            if (Indeterminate) classes.Add("sb-checkbox--indeterminate");
            if (Disabled) classes.Add("sb-checkbox--disabled");
            if (!string.IsNullOrWhiteSpace(Class)) classes.Add(Class);

            return string.Join(" ", classes);
        }
    }

    /// <summary>
    /// The element sequence numbers are fixed literals, so the diff matches frames across renders;
    /// the branches below use distinct numbers so a checked icon is never reused as the minus icon.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", CssClass);
        builder.AddAttribute(2, "style", Style);

        builder.OpenElement(3, "input");
        builder.AddAttribute(4, "type", "checkbox");
        builder.AddAttribute(5, "class", "sb-checkbox__input");
        builder.AddAttribute(6, "id", Id);
        builder.AddAttribute(7, "checked", Value);
        builder.AddAttribute(8, "disabled", Disabled);
        builder.AddAttribute(9, "aria-checked", GetAriaChecked());
        builder.AddAttribute(10, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleChange));
        // Unmatched attributes are added last on the input, so one named the same as an attribute
        // above (for example "class") replaces it.
        builder.AddMultipleAttributes(11, AdditionalAttributes);
        builder.CloseElement();

        builder.AddMarkupContent(12, "\n    ");

        builder.OpenElement(13, "span");
        builder.AddAttribute(14, "class", "sb-checkbox__box");
        // Value wins over Indeterminate, so a checked box never shows the minus icon.
        if (Value)
        {
            builder.OpenComponent<SbIcon>(15);
            builder.AddComponentParameter(16, "Name", "check");
            builder.AddComponentParameter(17, "Size", SbSize.Sm);
            builder.AddComponentParameter(18, "Class", "sb-checkbox__check");
            builder.CloseComponent();
        }
        else if (Indeterminate)
        {
            builder.OpenComponent<SbIcon>(19);
            builder.AddComponentParameter(20, "Name", "minus");
            builder.AddComponentParameter(21, "Size", SbSize.Sm);
            builder.AddComponentParameter(22, "Class", "sb-checkbox__indeterminate");
            builder.CloseComponent();
        }
        builder.CloseElement();

        if (!string.IsNullOrEmpty(Label) || ChildContent != null)
        {
            builder.OpenElement(23, "span");
            builder.AddAttribute(24, "class", "sb-checkbox__label");
            // ChildContent takes precedence over Label when both are set.
            if (ChildContent != null)
            {
                builder.AddContent(25, ChildContent);
            }
            else
            {
                builder.AddContent(26, Label);
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private string GetAriaChecked()
    {
        // Partial state is reported as "mixed" only while unchecked, since the box shows the check
        // icon when Value is true, as tested first below.
        if (Indeterminate && !Value) return "mixed";
        return Value ? "true" : "false";
    }

    private async Task HandleChange(ChangeEventArgs e)
    {
        // Guards against a change event arriving while the input is disabled, so no value is
        // raised.
        if (Disabled) return;
        
        // A null event value is read as unchecked; a non-bool value would throw on this cast.
        Value = (bool)(e.Value ?? false);
        await ValueChanged.InvokeAsync(Value);
    }
}
