using System.Globalization;

namespace ValdeRa.VelneNix.Utilities.DateUtils;

/// <summary>
/// Calendar arithmetic for the date pickers, done through .NET's own calendars: the Persian
/// culture with <see cref="PersianCalendar"/> for Jalali, the current culture with a Gregorian
/// calendar for Gregorian. Dates stay <see cref="DateTime"/> values; only months, years, names
/// and formatting follow the culture's calendar.
/// </summary>
public static class SbCalendarHelper
{
    /// <summary>Cells in a month view: six full weeks, so the grid keeps its height.</summary>
    private const int MonthViewDayCount = 42;

    private static readonly Lazy<CultureInfo> PersianCulture = new(() =>
    {
        var culture = (CultureInfo)CultureInfo.GetCultureInfo("fa-IR").Clone();
        culture.DateTimeFormat.Calendar = new PersianCalendar();
        return CultureInfo.ReadOnly(culture);
    });

    /// <summary>Jalali for a culture that uses the Persian calendar or language, else Gregorian.</summary>
    public static SbCalendarSystem GetCalendarSystemFromCulture(CultureInfo culture) =>
        culture.Calendar is PersianCalendar || culture.TwoLetterISOLanguageName == "fa"
            ? SbCalendarSystem.Jalali
            : SbCalendarSystem.Gregorian;

    /// <summary>The culture whose calendar, names and formats a picker uses.</summary>
    public static CultureInfo GetCulture(SbCalendarSystem calendarSystem) =>
        calendarSystem == SbCalendarSystem.Jalali ? PersianCulture.Value : GetGregorianCulture();

    /// <summary>
    /// The current culture where its calendar is Gregorian. A culture whose default calendar is
    /// another (ar-SA's Um al-Qura, fa-IR's Persian) gets its own Gregorian calendar, and one
    /// without any gets the invariant culture.
    /// </summary>
    private static CultureInfo GetGregorianCulture()
    {
        var culture = CultureInfo.CurrentCulture;
        if (culture.DateTimeFormat.Calendar is GregorianCalendar) return culture;

        var gregorian = culture.OptionalCalendars.OfType<GregorianCalendar>().FirstOrDefault();
        if (gregorian is null) return CultureInfo.InvariantCulture;
        var clone = (CultureInfo)culture.Clone();
        clone.DateTimeFormat.Calendar = gregorian;
        return CultureInfo.ReadOnly(clone);
    }

    /// <summary>Whether the calendar's culture is written right to left.</summary>
    public static bool IsRtl(SbCalendarSystem calendarSystem) =>
        GetCulture(calendarSystem).TextInfo.IsRightToLeft;

    /// <summary>The seven abbreviated day names, starting at <paramref name="firstDayOfWeek"/>.</summary>
    public static string[] GetDayNames(CultureInfo culture, DayOfWeek firstDayOfWeek)
    {
        var names = culture.DateTimeFormat.AbbreviatedDayNames;
        return Enumerable.Range(0, 7).Select(i => names[((int)firstDayOfWeek + i) % 7]).ToArray();
    }

    /// <summary>The first day of the month that holds <paramref name="date"/>, in the culture's calendar.</summary>
    public static DateTime GetMonthStart(DateTime date, CultureInfo culture) =>
        culture.DateTimeFormat.Calendar.AddDays(date.Date, 1 - culture.DateTimeFormat.Calendar.GetDayOfMonth(date));

    /// <summary>
    /// The days a month view shows: the days of the previous month that fill the first week, the
    /// month itself, then days of the next month up to six full weeks.
    /// </summary>
    public static IEnumerable<DateTime> GetMonthViewDays(DateTime monthStart, CultureInfo culture, DayOfWeek firstDayOfWeek)
    {
        var start = GetMonthStart(monthStart, culture);
        var leading = ((int)start.DayOfWeek - (int)firstDayOfWeek + 7) % 7;
        var first = start.AddDays(-leading);
        return Enumerable.Range(0, MonthViewDayCount).Select(i => first.AddDays(i));
    }

    /// <summary>The month number (1-based) in the culture's calendar.</summary>
    public static int GetMonth(DateTime date, CultureInfo culture) => culture.DateTimeFormat.Calendar.GetMonth(date);

    /// <summary>The year in the culture's calendar.</summary>
    public static int GetYear(DateTime date, CultureInfo culture) => culture.DateTimeFormat.Calendar.GetYear(date);

    /// <summary>The day of the month in the culture's calendar.</summary>
    public static int GetDayOfMonth(DateTime date, CultureInfo culture) => culture.DateTimeFormat.Calendar.GetDayOfMonth(date);

    /// <summary>The name of the month that holds <paramref name="date"/>.</summary>
    public static string GetMonthName(DateTime date, CultureInfo culture) =>
        culture.DateTimeFormat.GetMonthName(GetMonth(date, culture));

    /// <summary>The date in <paramref name="format"/>, or the culture's short date pattern when none is given.</summary>
    public static string FormatDate(DateTime date, string? format, CultureInfo culture) =>
        date.ToString(string.IsNullOrEmpty(format) ? "d" : format, culture);

    /// <summary>Saturday and Sunday in the Gregorian calendar, Friday in the Jalali one.</summary>
    public static bool IsWeekend(DateTime date, SbCalendarSystem calendarSystem) =>
        calendarSystem == SbCalendarSystem.Jalali
            ? date.DayOfWeek == DayOfWeek.Friday
            : date.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday;

    /// <summary>The date part of <paramref name="date"/>.</summary>
    public static DateOnly ToDateOnly(DateTime date) => DateOnly.FromDateTime(date);

    /// <summary>Midnight at the start of <paramref name="date"/>.</summary>
    public static DateTime ToDateTime(DateOnly date) => date.ToDateTime(TimeOnly.MinValue);
}
