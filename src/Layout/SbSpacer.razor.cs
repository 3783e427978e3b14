/*
 * Renders an empty div that takes up space and is hidden from assistive technology. GetStyle sets
 * its height, or makes it flexible, and optionally sets its width.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValdeRa.VelneNix.Components.Layout;

public class SbSpacer : ComponentBase
{
	[Parameter]
	public SbSpacerSize Size { get; set; } = SbSpacerSize.Medium;

	[Parameter]
	public string? Height { get; set; }

	[Parameter]
	public string? Width { get; set; }

	[Parameter]
	public bool Grow { get; set; }

	[Parameter]
	public string? Class { get; set; }

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		// Class is concatenated without a check, so a null Class leaves the string "sb-spacer ".
		builder.AddAttribute(1, "class", "sb-spacer " + Class);
		builder.AddAttribute(2, "style", GetStyle());
		builder.AddAttribute(3, "aria-hidden", "true");
		builder.CloseElement();
	}

	private string GetStyle()
	{
		var styles = new List<string>();

		// The size source is chosen in priority order: Grow wins over Height, and Height wins over
		// the Size preset. Width is applied independently of all three.
		if (Grow)
		{
			styles.Add("flex-grow: 1");
		}
		else if (!string.IsNullOrEmpty(Height))
		{
			styles.Add($"height: {Height}");
		}
		else
		{
			// Enum values not listed here fall back to 1rem, the same height as Medium.
			var height = Size switch
			{
				SbSpacerSize.ExtraSmall => "0.25rem",
				SbSpacerSize.Small => "0.5rem",
				SbSpacerSize.Medium => "1rem",
				SbSpacerSize.Large => "1.5rem",
				SbSpacerSize.ExtraLarge => "2rem",
				_ => "1rem"
			};
			styles.Add($"height: {height}");
		}

		if (!string.IsNullOrEmpty(Width))
		{
			styles.Add($"width: {Width}");
		}

		// The list is never empty, because exactly one of the three branches above always adds an
		// entry.
		return string.Join("; ", styles);
	}
}
