/*
 * Renders a flex stack div whose layout is expressed entirely as classes. It always emits a base
 * direction class, an align class and a justify class. Optional breakpoint direction and align
 * classes, a wrap class and the caller's Class are added as well. Only the gap and the caller's
 * Style go into the inline style, and unmatched attributes are passed through. The two static
 * helpers map the alignment and justification enums to the short class suffixes used in those
 * names.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValdeRa.VelneNix.Components.Layout;

public class SbStack : ComponentBase
{
	[Parameter]
	public SbStackDirection Direction { get; set; } = SbStackDirection.Column;

	[Parameter]
	public SbStackDirection? DirectionSm { get; set; }

	[Parameter]
	public SbStackDirection? DirectionMd { get; set; }

	[Parameter]
	public SbStackDirection? DirectionLg { get; set; }

	[Parameter]
	public SbStackDirection? DirectionXl { get; set; }

	[Parameter]
	public int Gap { get; set; } = 2;

	[Parameter]
	public SbAlign Align { get; set; } = SbAlign.Stretch;

	[Parameter]
	public SbAlign? AlignSm { get; set; }

	[Parameter]
	public SbAlign? AlignMd { get; set; }

	[Parameter]
	public SbAlign? AlignLg { get; set; }

	[Parameter]
	public SbAlign? AlignXl { get; set; }

	/// <summary>
	/// Justify has no initializer, so it starts at the enum's zero value and GetJustifyClass maps
	/// that value.
	/// </summary>
	[Parameter]
	public SbJustify Justify { get; set; }

	[Parameter]
	public bool Wrap { get; set; } = false;

	[Parameter]
	public RenderFragment? ChildContent { get; set; }

	[Parameter]
	public string? Class { get; set; }

	[Parameter]
	public string? Style { get; set; }

	[Parameter(CaptureUnmatchedValues = true)]
	public Dictionary<string, object>? AdditionalAttributes { get; set; }

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", CssClass);
		builder.AddAttribute(2, "style", ComputedStyle);
		builder.AddMultipleAttributes(3, AdditionalAttributes);
		builder.AddContent(4, ChildContent);
		builder.CloseElement();
	}

	private string CssClass
	{
		get
		{
			var classes = new List<string>
			{
				"sb-stack"
			};

			// The base direction is always emitted, so the breakpoint classes below only add
			// overrides. For example, Direction Column gives "sb-stack--column".
			classes.Add($"sb-stack--{Direction.ToString().ToLowerInvariant()}");

			if (DirectionSm.HasValue)
			{
				classes.Add($"sb-stack--sm-{DirectionSm.Value.ToString().ToLowerInvariant()}");
			}
			if (DirectionMd.HasValue)
			{
				classes.Add($"sb-stack--md-{DirectionMd.Value.ToString().ToLowerInvariant()}");
			}
			if (DirectionLg.HasValue)
			{
				classes.Add($"sb-stack--lg-{DirectionLg.Value.ToString().ToLowerInvariant()}");
			}
			if (DirectionXl.HasValue)
			{
				classes.Add($"sb-stack--xl-{DirectionXl.Value.ToString().ToLowerInvariant()}");
			}

			// Alignment goes through GetAlignClass instead of ToString, so undefined enum values
			// still produce a known suffix.
			classes.Add($"sb-stack--align-{GetAlignClass(Align)}");

			if (AlignSm.HasValue)
			{
				classes.Add($"sb-stack--sm-align-{GetAlignClass(AlignSm.Value)}");
			}
			if (AlignMd.HasValue)
			{
				classes.Add($"sb-stack--md-align-{GetAlignClass(AlignMd.Value)}");
			}
			if (AlignLg.HasValue)
			{
				classes.Add($"sb-stack--lg-align-{GetAlignClass(AlignLg.Value)}");
			}
			if (AlignXl.HasValue)
			{
				classes.Add($"sb-stack--xl-align-{GetAlignClass(AlignXl.Value)}");
			}

			// Justify is always emitted, even when it is left at its default value.
			classes.Add($"sb-stack--justify-{GetJustifyClass(Justify)}");

			if (Wrap)
			{
				classes.Add("sb-stack--wrap");
			}

			if (!string.IsNullOrWhiteSpace(Class))
			{
				classes.Add(Class);
			}

			return string.Join(" ", classes);
		}
	}

	private string ComputedStyle
	{
		get
		{
			// Gap is a spacing token index. The default of 2 gives "gap: var(--sb-space-2)".
			var style = new List<string>
			{
				$"gap: var(--sb-space-{Gap})"
			};

			// A non-blank Style is appended after the gap declaration, so it overrides gap if it
			// sets that property too.
			if (!string.IsNullOrWhiteSpace(Style))
			{
				style.Add(Style);
			}

			return string.Join("; ", style);
		}
	}

	/// <summary>
	/// Any value not listed maps to "stretch", which is the same as Align's default.
	/// </summary>
	private static string GetAlignClass(SbAlign align) => align switch
	{
		SbAlign.Start => "start",
		SbAlign.Center => "center",
		SbAlign.End => "end",
		SbAlign.Stretch => "stretch",
		SbAlign.Baseline => "baseline",
		_ => "stretch"
	};

	/// <summary>
	/// The space-distribution values are shortened, for example SpaceBetween gives "between", and
	/// unlisted values map to "start".
	/// </summary>
	private static string GetJustifyClass(SbJustify justify) => justify switch
	{
		SbJustify.Start => "start",
		SbJustify.Center => "center",
		SbJustify.End => "end",
		SbJustify.SpaceBetween => "between",
		SbJustify.SpaceAround => "around",
		SbJustify.SpaceEvenly => "evenly",
		_ => "start"
	};
}
