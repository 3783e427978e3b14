namespace ValdeRa.VelneNix.Localization;

/// <summary>
/// Marker type for the library's texts: components inject
/// <c>IStringLocalizer&lt;VelneNixResource&gt;</c>, which reads VelneNixResource.resx beside this
/// file and its culture-specific siblings. Hosts call <c>AddLocalization()</c>.
/// </summary>
public class VelneNixResource
{
}
