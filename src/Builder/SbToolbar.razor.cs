using System;

namespace ValdeRa.VelneNix.Components.Builder;

/// <summary>
/// Toolbar action definition.
/// </summary>
public class SbToolbarAction
{
    /// <summary>
    /// Icon to display.
    /// </summary>
    public string? Icon { get; set; }

    /// <summary>
    /// Icon text fallback.
    /// </summary>
    public string? IconText { get; set; }
    
    /// <summary>
    /// Action label.
    /// </summary>
    public string? Label { get; set; }
    
    /// <summary>
    /// Tooltip text.
    /// </summary>
    public string? Tooltip { get; set; }
    
    /// <summary>
    /// Whether action is active.
    /// </summary>
    public bool IsActive { get; set; }
    
    /// <summary>
    /// Whether action is disabled.
    /// </summary>
    public bool Disabled { get; set; }
    
    /// <summary>
    /// Whether this is a separator.
    /// </summary>
    public bool IsSeparator { get; set; }
    
    /// <summary>
    /// Whether this is a danger action.
    /// </summary>
    public bool IsDanger { get; set; }
    
    /// <summary>
    /// Unique ID.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString();
    
    /// <summary>
    /// Click action.
    /// </summary>
    public Action? OnClick { get; set; }

    /// <summary>Creates new action.</summary>
    public SbToolbarAction() { }

    /// <summary>Creates new action with icon and tooltip.</summary>
    public SbToolbarAction(string icon, string? tooltip = null)
    {
        // This overload sets only Icon and Tooltip. Label and IconText stay null, the flags stay
        // false, and Id keeps its generated GUID.
        Icon = icon;
        Tooltip = tooltip;
    }

    /// <summary>Creates a separator action.</summary>
    public static SbToolbarAction Separator() => new() { IsSeparator = true };
}
