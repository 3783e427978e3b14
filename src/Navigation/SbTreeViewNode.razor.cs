/*
 * Renders one item of a tree. When the item is expanded, it renders a node component for each
 * child returned by ChildSelector, passing down the same selector delegates and Level + 1.
 * Selection, check state and checkbox visibility are read from the SbTreeView cascaded as Parent,
 * and clicks, toggles and checkbox changes are forwarded to it. With no parent, Select and
 * OnCheckChange do nothing, and Toggle only flips the local flag. Expansion comes from
 * IsExpandedSelector when it is given, and otherwise from the node's own _isExpanded field.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

using ValdeRa.VelneNix.Components.Common;
using ValdeRa.VelneNix.Localization;

namespace ValdeRa.VelneNix.Components.Navigation;

public class SbTreeViewNode<TItem> : ComponentBase
{
	private SbTreeView<TItem>? _parent;
	/// <summary>
	/// This flag is only read when IsExpandedSelector is null. It starts false, so those nodes
	/// begin collapsed.
	/// </summary>
	private bool _isExpanded;

	[Inject]
	private IStringLocalizer<VelneNixResource> L { get; set; } = default!;

	[Parameter]
	public TItem Item { get; set; } = default!;

	[Parameter]
	public int Level { get; set; }

	/// <summary>
	/// The default returns no children, so every node is a leaf unless a selector is supplied.
	/// </summary>
	[Parameter]
	public Func<TItem, IEnumerable<TItem>> ChildSelector { get; set; } = _ => [];

	[Parameter]
	public Func<TItem, string> TextSelector { get; set; } = item => item?.ToString() ?? "";

	[Parameter]
	public Func<TItem, string?>? IconSelector { get; set; }

	[Parameter]
	public Func<TItem, bool>? IsExpandedSelector { get; set; }

	[Parameter]
	public Func<TItem, bool>? IsSelectedSelector { get; set; }

	/// <summary>
	/// Child nodes are not given Parent as a parameter. They receive it through the same cascade as
	/// this node.
	/// </summary>
	[CascadingParameter]
	public SbTreeView<TItem>? Parent
	{
		get => _parent;
		set => _parent = value;
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// ToList evaluates the selector once, so the same list drives hasChildren and the child
		// loop below.
		var children = ChildSelector(Item).ToList();
		var hasChildren = children.Any();
		var isExpanded = IsExpandedSelector?.Invoke(Item) ?? _isExpanded;
		// Selection is read from the parent. Without a parent, no node shows as selected.
		var isSelected = _parent?.IsSelected(Item) ?? false;
		var icon = IconSelector?.Invoke(Item);

		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "sb-treeview-node " + (hasChildren && isExpanded ? "sb-treeview-node--expanded" : ""));
		builder.AddAttribute(2, "role", "treeitem");
		// Level is zero-based, while aria-level is one-based, so a root node at Level 0 gets
		// aria-level 1.
		builder.AddAttribute(3, "aria-level", Level + 1);
		// For leaf nodes a null value is passed, so Blazor omits aria-expanded entirely.
		builder.AddAttribute(4, "aria-expanded", hasChildren ? (isExpanded ? "true" : "false") : null);

		builder.OpenElement(5, "div");
		builder.AddAttribute(6, "class", "sb-treeview-node__content " + (isSelected ? "sb-treeview-node__content--selected" : ""));
		// The indent grows with depth. Level 2 gives calc(2 * var(--sb-space-5) +
		// var(--sb-space-2)).
		builder.AddAttribute(7, "style", $"padding-inline-start: calc({Level} * var(--sb-space-5) + var(--sb-space-2))");
		builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Select));

		if (hasChildren)
		{
			builder.OpenElement(9, "button");
			builder.AddAttribute(10, "type", "button");
			builder.AddAttribute(11, "class", "sb-treeview-node__toggle");
			builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Toggle));
			// Stopping propagation keeps a toggle click from also reaching the content row's
			// onclick, so toggling does not select the node.
			builder.AddEventStopPropagationAttribute(13, "onclick", true);
			// The label names the action a click will perform: "Collapse" while the node is
			// expanded, "Expand" while it is collapsed.
			builder.AddAttribute(14, "aria-label", isExpanded ? L["Collapse"].Value : L["Expand"].Value);
			builder.OpenComponent<SbIcon>(15);
			builder.AddComponentParameter(16, "Name", "chevron-right");
			builder.AddComponentParameter(17, "Size", SbSize.Sm);
			builder.AddComponentParameter(18, "Class", "sb-treeview-node__chevron");
			builder.AddComponentParameter(19, "Mirror", true);
			builder.CloseComponent();
			builder.CloseElement();
		}
		else
		{
			// Leaf nodes render a spacer span in the position where the toggle button would
			// otherwise appear.
			builder.AddMarkupContent(20, "<span class=\"sb-treeview-node__spacer\"></span>");
		}

		if (_parent is not null && _parent.ShowCheckboxes)
		{
			builder.OpenElement(21, "input");
			builder.AddAttribute(22, "type", "checkbox");
			builder.AddAttribute(23, "class", "sb-treeview-node__checkbox");
			builder.AddAttribute(24, "checked", _parent.IsChecked(Item));
			builder.AddAttribute(25, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnCheckChange));
			// A checkbox click also stops at the checkbox, so checking a node does not select it.
			builder.AddEventStopPropagationAttribute(26, "onclick", true);
			builder.CloseElement();
		}

		if (!string.IsNullOrEmpty(icon))
		{
			builder.OpenElement(27, "span");
			builder.AddAttribute(28, "class", "sb-treeview-node__icon");
			builder.OpenComponent<SbIcon>(29);
			builder.AddComponentParameter(30, "Name", icon);
			builder.AddComponentParameter(31, "Size", SbSize.Sm);
			builder.CloseComponent();
			builder.CloseElement();
		}

		builder.OpenElement(32, "span");
		builder.AddAttribute(33, "class", "sb-treeview-node__text");
		builder.AddContent(34, TextSelector(Item));
		builder.CloseElement();

		builder.CloseElement();

		// Children are only rendered while the node is expanded, so collapsed subtrees are not
		// built at all.
		if (hasChildren && isExpanded)
		{
			builder.OpenElement(35, "div");
			builder.AddAttribute(36, "class", "sb-treeview-node__children");
			builder.AddAttribute(37, "role", "group");
			foreach (var child in children)
			{
				// Every child uses sequence 38, as loops require. With no key set, children are
				// matched by position when the tree is rendered again.
				builder.OpenComponent<SbTreeViewNode<TItem>>(38);
				builder.AddComponentParameter(39, "Item", child);
				builder.AddComponentParameter(40, "Level", Level + 1);
				builder.AddComponentParameter(41, "ChildSelector", ChildSelector);
				builder.AddComponentParameter(42, "TextSelector", TextSelector);
				builder.AddComponentParameter(43, "IconSelector", IconSelector);
				builder.AddComponentParameter(44, "IsExpandedSelector", IsExpandedSelector);
				builder.AddComponentParameter(45, "IsSelectedSelector", IsSelectedSelector);
				builder.CloseComponent();
			}
			builder.CloseElement();
		}

		builder.CloseElement();
	}

	private async Task Toggle()
	{
		// The local flag is flipped before the parent is notified. When IsExpandedSelector is set,
		// the displayed state follows the selector, not this flag.
		_isExpanded = !_isExpanded;
		if (_parent is not null)
		{
			await _parent.ToggleItem(Item);
		}
	}

	private async Task Select()
	{
		if (_parent is not null)
		{
			await _parent.SelectItem(Item);
		}
	}

	private async Task OnCheckChange(ChangeEventArgs e)
	{
		// A null value is treated as unchecked. Otherwise the value is cast to bool.
		bool isChecked = (bool)(e.Value ?? false);
		if (_parent is not null)
		{
			await _parent.ToggleCheck(Item, isChecked);
		}
	}
}
