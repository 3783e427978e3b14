/*
 * Renders a grid div that uses two channels. The base column count and the gaps go into the inline
 * style, with Columns written as the custom property --sb-grid-columns. Each breakpoint column
 * count that is set becomes a modifier class. The caller's Class and Style are appended last, and
 * unmatched attributes are passed through.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValdeRa.VelneNix.Components.Layout;

public class SbGrid : ComponentBase
{
	[Parameter]
	public int Columns { get; set; } = 12;

	[Parameter]
	public int? ColumnsSm { get; set; }

	[Parameter]
	public int? ColumnsMd { get; set; }

	[Parameter]
	public int? ColumnsLg { get; set; }

	[Parameter]
	public int? ColumnsXl { get; set; }

	[Parameter]
	public int Gap { get; set; } = 4;

	[Parameter]
	public int? RowGap { get; set; }

	[Parameter]
	public int? ColumnGap { get; set; }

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
				"sb-grid"
			};

			// Breakpoint counts add classes only when set. For example, ColumnsMd 6 adds
			// "sb-grid--md-6", and an unset breakpoint adds nothing.
			if (ColumnsSm.HasValue)
			{
				classes.Add($"sb-grid--sm-{ColumnsSm.Value}");
			}

			if (ColumnsMd.HasValue)
			{
				classes.Add($"sb-grid--md-{ColumnsMd.Value}");
			}

			if (ColumnsLg.HasValue)
			{
				classes.Add($"sb-grid--lg-{ColumnsLg.Value}");
			}

			if (ColumnsXl.HasValue)
			{
				classes.Add($"sb-grid--xl-{ColumnsXl.Value}");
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
			var style = new List<string>
			{
				$"--sb-grid-columns: {Columns}"
			};

			// Setting either RowGap or ColumnGap splits the single gap into two, and the side that
			// is not set falls back to Gap. For example, RowGap 2 with Gap 4 gives row-gap
			// var(--sb-space-2) and column-gap var(--sb-space-4).
			if (RowGap.HasValue || ColumnGap.HasValue)
			{
				style.Add($"row-gap: var(--sb-space-{RowGap ?? Gap})");
				style.Add($"column-gap: var(--sb-space-{ColumnGap ?? Gap})");
			}
			else
			{
				// Gap is used as a spacing token index, not as a length, so Gap 4 becomes
				// var(--sb-space-4).
				style.Add($"gap: var(--sb-space-{Gap})");
			}

			if (!string.IsNullOrWhiteSpace(Style))
			{
				// The caller's Style comes after the computed declarations, so it wins for any
				// property they share.
				style.Add(Style);
			}

			// With the defaults this yields "--sb-grid-columns: 12; gap: var(--sb-space-4)".
			return string.Join("; ", style);
		}
	}
}
