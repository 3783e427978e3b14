/*
 * Renders one grid cell div. The base span goes into the inline custom property --sb-grid-span,
 * and each breakpoint span that is set becomes a modifier class. The caller's Class and Style are
 * appended after the computed values, and unmatched attributes are passed through.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValdeRa.VelneNix.Components.Layout;

public class SbGridItem : ComponentBase
{
	[Parameter]
	public int Span { get; set; } = 1;

	[Parameter]
	public int? SpanSm { get; set; }

	[Parameter]
	public int? SpanMd { get; set; }

	[Parameter]
	public int? SpanLg { get; set; }

	[Parameter]
	public int? SpanXl { get; set; }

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
				"sb-grid-item"
			};

			if (SpanSm.HasValue)
			{
				// Interpolating the nullable value prints its number, since HasValue was checked.
				// SpanSm 3 adds "sb-grid-item--sm-3".
				classes.Add($"sb-grid-item--sm-{SpanSm}");
			}

			if (SpanMd.HasValue)
			{
				classes.Add($"sb-grid-item--md-{SpanMd}");
			}

			if (SpanLg.HasValue)
			{
				classes.Add($"sb-grid-item--lg-{SpanLg}");
			}

			if (SpanXl.HasValue)
			{
				classes.Add($"sb-grid-item--xl-{SpanXl}");
			}

			// Whitespace-only Class values are skipped, so they never add an empty entry to the
			// class list.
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
				$"--sb-grid-span: {Span}"
			};

			if (!string.IsNullOrWhiteSpace(Style))
			{
				style.Add(Style);
			}

			// Example: Span 2 with Style "order: 1" gives "--sb-grid-span: 2; order: 1".
			return string.Join("; ", style);
		}
	}
}
