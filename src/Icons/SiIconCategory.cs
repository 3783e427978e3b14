namespace ValdeRa.VelneNix.Icons;

/// <summary>
/// Category of an icon in the generated icon table.
/// </summary>
public enum SiIconCategory
{
    Navigation,
    Actions,
    Media,
    Files,
    Users,
    Security,
    System,
    Charts,
    Time,
    Communication,
    Location,
    Logistics,
    Commerce,
    Layout,
    Typography,
    Feedback,
    Devices,
    Development,
    Tools,
    Design,
    Ai,
    Data,
    Health,
    Travel
}
