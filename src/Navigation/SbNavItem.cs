/*
 * Renders a navigation link that adds an active class when the current address matches Href,
 * compared either exactly or by path prefix according to Match. It subscribes to
 * NavigationManager.LocationChanged on initialization, so each navigation triggers a re-render and
 * a fresh IsActive check. Dispose removes that handler.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace ValdeRa.VelneNix.Components.Navigation;

public class SbNavItem : ComponentBase, IDisposable {
    [Inject]
    private NavigationManager NavigationManager { get; set; } = default!;

    [Parameter]
    public string? Href { get; set; }

    [Parameter]
    public string Text { get; set; } = default!;

    [Parameter]
    public RenderFragment? Icon { get; set; }

    [Parameter]
    public RenderFragment? Badge { get; set; }

    [Parameter]
    public NavLinkMatch Match { get; set; } = NavLinkMatch.Prefix;

    [Parameter]
    public bool Disabled { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public string? Style { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// The active state is worked out on render, so the item renders again after each navigation.
    /// </summary>
    protected override void OnInitialized() {
        NavigationManager.LocationChanged += OnLocationChanged;
    }

    private void OnLocationChanged(object? sender, LocationChangedEventArgs args) {
        // InvokeAsync queues the render on the component's dispatcher rather than calling
        // StateHasChanged straight from the event; the returned task is discarded.
        _ = InvokeAsync(StateHasChanged);
    }

    public void Dispose() {
        NavigationManager.LocationChanged -= OnLocationChanged;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenElement(0, "a");
        builder.AddAttribute(1, "href", Href);
        builder.AddAttribute(2, "class", CssClass);
        builder.AddAttribute(3, "style", Style);
        // Added after class and style, so a class or style key among the captured attributes
        // replaces the computed value.
        builder.AddMultipleAttributes(4, AdditionalAttributes);
        if (Icon is not null) {
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "sb-nav-item__icon");
            builder.AddContent(7, Icon);
            builder.CloseElement();
        }
        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "sb-nav-item__text");
        builder.AddContent(10, Text);
        builder.CloseElement();
        if (Badge is not null) {
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "sb-nav-item__badge");
            builder.AddContent(13, Badge);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private bool IsActive {
        get {
            if (string.IsNullOrEmpty(Href)) return false;

            var currentUri = NavigationManager.Uri;
            var baseUri = NavigationManager.BaseUri;
            var currentPath = currentUri.StartsWith(baseUri)
                ? currentUri[baseUri.Length..]
                : currentUri;

            var targetPath = Href.TrimStart('/');
            currentPath = currentPath.TrimStart('/');

            if (Match == NavLinkMatch.All) {
                return string.Equals(currentPath, targetPath, StringComparison.OrdinalIgnoreCase);
            }

            // An empty target, such as Href "/", matches only the base address itself under
            // Prefix; otherwise it would be a prefix of every path.
            if (string.IsNullOrEmpty(targetPath)) {
                return string.IsNullOrEmpty(currentPath);
            }

            // The prefix must end at a segment boundary, as with NavLink, so Href "orders" is
            // active at "orders/5" and "orders?page=2" but Href "order" is not.
            return currentPath.StartsWith(targetPath, StringComparison.OrdinalIgnoreCase)
                && (currentPath.Length == targetPath.Length || targetPath.EndsWith('/')
                    || currentPath[targetPath.Length] is '/' or '?' or '#');
        }
    }

    private string? CssClass {
        get {
            // Builds the class list in a fixed order. Class is appended only when it has non-space
            // text, so no trailing space appears.
            var classes = new List<string> { "sb-nav-item" };

            if (IsActive) classes.Add("sb-nav-item--active");
            if (Disabled) classes.Add("sb-nav-item--disabled");

            if (!string.IsNullOrWhiteSpace(Class)) {
                classes.Add(Class);
            }

            return string.Join(" ", classes);
        }
    }
}
