/*
 * Plain data for one breadcrumb entry: its label, an optional link and optional icon text, all
 * read by SbBreadcrumb when it renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValdeRa.VelneNix.Components.Navigation;

public class SbBreadcrumbItem {
    public string Text { get; set; } = string.Empty;
    public string? Href { get; set; }
    public string? Icon { get; set; }

    public SbBreadcrumbItem() { }

    public SbBreadcrumbItem(string text, string? href = null) {
        Text = text;
        Href = href;
    }
}
