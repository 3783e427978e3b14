namespace ValdeRa.VelneNix.Utilities.DateUtils;

/// <summary>
/// The calendar a date picker shows its months in.
/// </summary>
public enum SbCalendarSystem
{
    /// <summary>The Gregorian calendar, in the current culture.</summary>
    Gregorian,

    /// <summary>The Persian (Solar Hijri) calendar, in the Persian culture, right to left.</summary>
    Jalali
}
