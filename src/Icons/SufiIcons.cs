using System.Net;

namespace ValdeRa.VelneNix.Icons;

/// <summary>
/// Icon catalog over <see cref="SufiIconsGenerated"/>. The table holds keys, categories and alt
/// texts but no drawings, so a known key gives a blank placeholder &lt;svg&gt; carrying its key
/// and alt text.
/// </summary>
public static class SufiIcons
{
    // The first entry wins should the table ever repeat a key.
    private static readonly Dictionary<string, string> AltTexts = SufiIconsGenerated.CsvIcons
        .GroupBy(icon => icon.Key, StringComparer.OrdinalIgnoreCase)
        .ToDictionary(group => group.Key, group => group.First().Alt, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The SVG markup for an icon key, or an empty string for an empty or unknown key.
    /// </summary>
    public static string GetSvg(string? name)
    {
        if (string.IsNullOrEmpty(name) || !AltTexts.TryGetValue(name, out var alt))
            return string.Empty;

        return $"<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" width=\"1em\" height=\"1em\" data-icon=\"{WebUtility.HtmlEncode(name)}\"><title>{WebUtility.HtmlEncode(alt)}</title></svg>";
    }
}
