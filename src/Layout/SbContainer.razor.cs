/*
 * Renders one div whose class list is built from the maximum width, the gutters flag and the
 * caller's Class, with Style and any unmatched attributes passed through as they are.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValdeRa.VelneNix.Components.Layout;

public class SbContainer : ComponentBase
{
	[Parameter]
	public SbContainerMaxWidth MaxWidth { get; set; } = SbContainerMaxWidth.Lg;

	[Parameter]
	public bool DisableGutters { get; set; } = false;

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
		// CssClass is rebuilt on every render, so a change to MaxWidth, DisableGutters or Class
		// shows up on the next render.
		builder.AddAttribute(1, "class", CssClass);
		builder.AddAttribute(2, "style", Style);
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
				"sb-container"
			};

			// The enum name is lowercased, so MaxWidth Lg gives "sb-container--lg".
			classes.Add($"sb-container--{MaxWidth.ToString().ToLowerInvariant()}");

			if (DisableGutters)
			{
				classes.Add("sb-container--no-gutters");
			}

			if (!string.IsNullOrWhiteSpace(Class))
			{
				classes.Add(Class);
			}

			// Example: Lg with gutters disabled and Class "hero" gives "sb-container
			// sb-container--lg sb-container--no-gutters hero".
			return string.Join(" ", classes);
		}
	}
}
