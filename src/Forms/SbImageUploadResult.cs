namespace ValdeRa.VelneNix.Forms;

/// <summary>
/// What a host's OnImageUpload handler answers for an uploaded image.
/// </summary>
public class SbImageUploadResult
{
    /// <summary>Where the uploaded image is served.</summary>
    public string? Url { get; set; }

    /// <summary>The image's alternative text.</summary>
    public string? Alt { get; set; }
}
