/*
 * Renders a file picker whose label doubles as a drop zone, and keeps a running list of picked
 * files below it, each with its size and a remove button. A pick from the inner InputFile goes to
 * HandleFilesSelected, which filters by size and count, appends to _files and reports the whole
 * list through OnFilesSelected. RemoveFile takes one file out and reports both the removed file
 * and the new list. The drag handlers only toggle _isDragging, which DropzoneCssClass turns into a
 * styling class; files are added only through the InputFile change event.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ValdeRa.VelneNix.Components.Forms;

/// <summary>
/// SbFileUpload component.
/// </summary>
public class SbFileUpload : ComponentBase
{
    [Parameter]
    public bool Multiple { get; set; }

    [Parameter]
    public string? Accept { get; set; }

    [Parameter]
    public long? MaxFileSizeBytes { get; set; }

    [Parameter]
    public int? MaxFiles { get; set; }

    [Parameter]
    public EventCallback<IReadOnlyList<IBrowserFile>> OnFilesSelected { get; set; }

    [Parameter]
    public EventCallback<IBrowserFile> OnFileRemoved { get; set; }

    [Parameter]
    public bool Disabled { get; set; }

    [Parameter]
    public RenderFragment? DragText { get; set; }

    [Parameter]
    public RenderFragment<IBrowserFile>? FileItemTemplate { get; set; }

    [Parameter]
    public string? Class { get; set; }

    private InputFile? _inputFile;
    /// <summary>
    /// Files kept across picks; the list is never cleared here, so each new pick is added to the
    /// earlier ones, and MaxFiles counts them all.
    /// </summary>
    private List<IBrowserFile> _files = new();
    private bool _isDragging;

    /// <summary>
    /// Example: while dragging over an enabled zone this yields "sb-file-upload__dropzone
    /// sb-file-upload__dropzone--dragging".
    /// </summary>
    private string DropzoneCssClass
    {
        get
        {
            var classes = new List<string> { "sb-file-upload__dropzone" };

            if (_isDragging)
            {
                classes.Add("sb-file-upload__dropzone--dragging");
            }

            if (Disabled)
            {
                classes.Add("sb-file-upload__dropzone--disabled");
            }

            return string.Join(" ", classes);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sb-file-upload " + Class);

        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", DropzoneCssClass);
        // Callbacks made with this component as receiver re-render it after the handler runs, so a
        // change to _isDragging shows up in the dropzone class at once.
        builder.AddAttribute(4, "ondragenter", EventCallback.Factory.Create<DragEventArgs>(this, HandleDragEnter));
        builder.AddAttribute(5, "ondragleave", EventCallback.Factory.Create<DragEventArgs>(this, HandleDragLeave));
        builder.AddAttribute(6, "ondragover", EventCallback.Factory.Create<DragEventArgs>(this, HandleDragOver));
        builder.AddAttribute(7, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, HandleDrop));

        builder.OpenComponent<InputFile>(8);
        builder.AddComponentParameter(9, "class", "sb-file-upload__input");
        builder.AddComponentParameter(10, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, HandleFilesSelected));
        // Accept, multiple and disabled are not InputFile parameters of their own, so they pass
        // through to the rendered input element as attributes; a false value leaves the attribute
        // out.
        builder.AddComponentParameter(11, "accept", Accept);
        builder.AddComponentParameter(12, "multiple", Multiple);
        builder.AddComponentParameter(13, "disabled", Disabled);
        builder.AddComponentReferenceCapture(14, component => _inputFile = (InputFile)component);
        builder.CloseComponent();

        builder.AddMarkupContent(15, "\n        ");
        builder.AddMarkupContent(16, "<span class=\"sb-file-upload__icon\"><svg width=\"48\" height=\"48\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.5\"><path d=\"M21 15v4a2 2 0 01-2 2H5a2 2 0 01-2-2v-4M17 8l-5-5-5 5M12 3v12\"></path></svg></span>\n        ");

        builder.OpenElement(17, "span");
        builder.AddAttribute(18, "class", "sb-file-upload__text");
        if (DragText != null)
        {
            builder.AddContent(19, DragText);
        }
        else
        {
            builder.AddMarkupContent(20, "<span>Drag and drop files here, or <strong>browse</strong></span>");
        }
        builder.CloseElement();

        // The hint line appears only when there is an accepted-types or size limit to show;
        // MaxFiles is not part of it.
        if (!string.IsNullOrEmpty(Accept) || MaxFileSizeBytes.HasValue)
        {
            builder.OpenElement(21, "span");
            builder.AddAttribute(22, "class", "sb-file-upload__text");
            builder.AddAttribute(23, "style", "font-size: var(--sb-font-size-xs);");
            builder.AddContent(24, GetConstraintsText());
            builder.CloseElement();
        }

        builder.CloseElement();

        if (_files.Any())
        {
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "sb-file-upload__list");

            foreach (var file in _files)
            {
                // A FileItemTemplate draws the whole row in place of the default one.
                if (FileItemTemplate is not null)
                {
                    builder.AddContent(46, FileItemTemplate(file));
                    continue;
                }

                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "class", "sb-file-upload__item");
                builder.AddMarkupContent(29, "<span class=\"sb-file-upload__item-icon\"><svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><path d=\"M13 2H6a2 2 0 00-2 2v16a2 2 0 002 2h12a2 2 0 002-2V9z\"></path>\n                            <path d=\"M13 2v7h7\"></path></svg></span>\n                    ");

                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "sb-file-upload__item-info");

                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "sb-file-upload__item-name");
                builder.AddContent(34, file.Name);
                builder.CloseElement();

                builder.AddMarkupContent(35, "\n                        ");

                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "class", "sb-file-upload__item-size");
                builder.AddContent(38, FormatFileSize(file.Size));
                builder.CloseElement();

                builder.CloseElement();

                builder.AddMarkupContent(39, "\n                    ");

                builder.OpenElement(40, "button");
                builder.AddAttribute(41, "type", "button");
                builder.AddAttribute(42, "class", "sb-file-upload__item-remove");
                // The lambda captures this iteration's file, so each button removes its own entry.
                builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveFile(file)));
                builder.AddAttribute(44, "aria-label", "Remove file");
                builder.AddMarkupContent(45, "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><path d=\"M18 6L6 18M6 6l12 12\"></path></svg>");
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private async Task HandleFilesSelected(InputFileChangeEventArgs args)
    {
        // Every file of the pick is read; the MaxFiles guard below keeps the first ones.
        var files = Multiple
            ? args.GetMultipleFiles(args.FileCount)
            : new[] { args.File };

        // The size check runs before the count check, so an oversized file is skipped without
        // using a slot. Example: MaxFiles 3 with two files kept and a pick of four small files
        // adds the first, then stops at the second because the count has reached 3.
        foreach (var file in files)
        {
            // Validate file size
            if (MaxFileSizeBytes.HasValue && file.Size > MaxFileSizeBytes.Value)
            {
                continue; // Skip files that exceed the maximum size
            }

            // Validate max files
            if (MaxFiles.HasValue && _files.Count >= MaxFiles.Value)
            {
                break;
            }

            _files.Add(file);
        }

        // The callback receives the _files list itself, even when nothing new was added, so it
        // always sees the full current selection.
        await OnFilesSelected.InvokeAsync(_files);
    }

    /// <summary>
    /// Removes by reference, then raises OnFileRemoved before OnFilesSelected with the shortened
    /// list.
    /// </summary>
    private async Task RemoveFile(IBrowserFile file)
    {
        _files.Remove(file);
        await OnFileRemoved.InvokeAsync(file);
        await OnFilesSelected.InvokeAsync(_files);
    }

    private void HandleDragEnter()
    {
        // A disabled zone never enters the dragging state; leaving or dropping clears it either
        // way.
        if (!Disabled)
        {
            _isDragging = true;
        }
    }

    private void HandleDragLeave()
    {
        _isDragging = false;
    }

    private void HandleDragOver()
    {
    }

    private void HandleDrop()
    {
        _isDragging = false;
    }

    /// <summary>
    /// Example: Accept ".pdf" and a 1048576-byte limit give "Allowed: .pdf • Max size: 1 MB".
    /// </summary>
    private string GetConstraintsText()
    {
        var parts = new List<string>();

        if (!string.IsNullOrEmpty(Accept))
        {
            parts.Add($"Allowed: {Accept}");
        }

        if (MaxFileSizeBytes.HasValue)
        {
            parts.Add($"Max size: {FormatFileSize(MaxFileSizeBytes.Value)}");
        }

        return string.Join(" • ", parts);
    }

    /// <summary>
    /// Divides by 1024 until the value is under 1024 or GB is reached, then prints at most two
    /// decimals. Example: 0 bytes gives "0 B", 1536 bytes gives 1.5 KB, and 3000 bytes is 2.9296875
    /// KB, printed as 2.93 KB. Larger values stay in GB, so 2 TB prints as 2048 GB.
    /// </summary>
    private static string FormatFileSize(long bytes)
    {
        string[] sizes = { "B", "KB", "MB", "GB" };
        double len = bytes;
        int order = 0;
        while (len >= 1024 && order < sizes.Length - 1)
        {
            order++;
            len /= 1024;
        }
        return $"{len:0.##} {sizes[order]}";
    }
}
