/*
 * Binds a browser-side rich text editor to a Blazor component. After the first render it creates
 * the script bridge, can load contributed toolbar items from an IRteToolbarService, and starts the
 * editor, whose returned id every later call must pass. Afterwards, parameter changes are pushed
 * to the script only when they differ from the last values sent. The script calls back through the
 * JSInvokable methods with edits, selection formats, focus and blur. The link and image dialogs
 * keep their fields in private state until Apply sends them, and DisposeAsync tears the script
 * editor down.
 */
using System.Collections.Generic;
using System;
using System.Text.Json;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using System.Globalization;
using Microsoft.Extensions.Localization;
using ValdeRa.VelneNix.Components.Actions;
using ValdeRa.VelneNix.Components.Common;
using ValdeRa.VelneNix.Components.Layout;
using ValdeRa.VelneNix.Components.Overlays;
using ValdeRa.VelneNix.Contracts.Editors;
using ValdeRa.VelneNix.Forms;
using ValdeRa.VelneNix.Interop;
using ValdeRa.VelneNix.Localization;
using Microsoft.JSInterop;

namespace ValdeRa.VelneNix.Components.Forms;

public partial class SbRichTextEditor
{
    /// <summary>
    /// Formats at the current selection as last reported by OnSelectionChange. Values may arrive as
    /// JsonElement, so readers unwrap them before testing. It starts empty, so no toolbar button
    /// shows active before the first report.
    /// </summary>
    private Dictionary<string, object?> _activeFormats = new Dictionary<string, object?>();

    /// <summary>
    /// Contributed items keyed by Id, holding only those with a click handler. OnToolbarClickAsync
    /// checks this map first, so a contributor's action wins over built-in handling for the same
    /// id. ToDictionary throws if two such items share an Id.
    /// </summary>
    private Dictionary<string, RteToolbarContributedItem> _contributedItemsMap = new();
    
    /// <summary>
    /// Content in the form chosen by Mode. Host changes are sent to the editor, and editor edits
    /// are written back here and raised through ValueChanged.
    /// </summary>
    [Parameter]
    public string? Value
    {
        get;
        set;
    }
    
    [Parameter]
    public EventCallback<string?> ValueChanged
    {
        get;
        set;
    }
    
    /// <summary>
    /// Decides what Value holds: HTML, plain text or Markdown. It is passed with content sets from
    /// the host and chooses which form OnEditorChangeAsync reports back.
    /// </summary>
    [Parameter]
    public SbEditorMode Mode
    {
        get;
        set;
    } = SbEditorMode.Html;
    
    /// <summary>
    /// Written into a CSS custom property by GetContainerStyle; an empty value leaves the style
    /// unset.
    /// </summary>
    [Parameter]
    public string Height
    {
        get;
        set;
    } = "300px";

    /// <summary>
    /// Used here only as an argument when the toolbar service builds the contributed toolbar.
    /// </summary>
    [Parameter]
    public bool IncludeDefaultToolbarItems
    {
        get;
        set;
    } = true;
    
    /// <summary>
    /// A non-empty list takes precedence over contributed items and the built-in set in
    /// GetToolbarItems; an empty list counts as not given.
    /// </summary>
    [Parameter]
    public IReadOnlyList<SbEditorToolbarItem>? ToolbarItems
    {
        get;
        set;
    }
    
    /// <summary>
    /// Null means SbPasteCleanupOptions.Default is sent to the script, both at startup and when the
    /// parameter changes.
    /// </summary>
    [Parameter]
    public SbPasteCleanupOptions? PasteCleanupOptions
    {
        get;
        set;
    }
    
    [Parameter]
    public Func<IBrowserFile, Task<SbImageUploadResult>>? OnImageUpload
    {
        get;
        set;
    }
    
    [Parameter]
    public string? Placeholder
    {
        get;
        set;
    }
    
    [Parameter]
    public bool ReadOnly
    {
        get;
        set;
    }
    
    [Parameter]
    public bool Disabled
    {
        get;
        set;
    }

    /// <summary>
    /// Null means the direction follows the current UI culture.
    /// </summary>
    [Parameter]
    public bool? RightToLeft
    {
        get;
        set;
    }

    /// <summary>
    /// For example, with RightToLeft null under a culture whose TextInfo is right-to-left, this is
    /// true. The editor then gets direction rtl, right alignment at startup and the rtl container
    /// class.
    /// </summary>
    private bool EffectiveRightToLeft => RightToLeft ?? CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft;
    
    [Parameter]
    public string? Class
    {
        get;
        set;
    }
    
    [Parameter]
    public bool HideToolbar
    {
        get;
        set;
    }
    
    [Parameter]
    public bool ShowCharacterCount
    {
        get;
        set;
    }
    
    [Parameter]
    public bool ShowWordCount
    {
        get;
        set;
    }
    
    [Parameter]
    public EventCallback<string?> OnChange
    {
        get;
        set;
    }
    
    [Parameter]
    public EventCallback OnFocus
    {
        get;
        set;
    }
    
    [Parameter]
    public EventCallback OnBlur
    {
        get;
        set;
    }
    
    /// <summary>
    /// When set, toolbar items and click handlers are fetched from IRteToolbarService after the
    /// first render. If no such service is registered, the toolbar falls back to ToolbarItems or
    /// the built-in set.
    /// </summary>
    [Parameter]
    public bool UseToolbarContributors
    {
        get;
        set;
    }

    [Parameter]
    public string ToolbarAriaLabel { get; set; } = "Text formatting";
    
    [Parameter]
    public string EditorAriaLabel { get; set; } = "Rich text editor";
    
    [Parameter]
    public string WordCountFormat { get; set; } = "{0} words";
    
    [Parameter]
    public string CharacterCountFormat { get; set; } = "{0} characters";
    
    [Parameter]
    public string LinkDialogTitle { get; set; } = "Insert link";
    
    [Parameter]
    public string ImageDialogTitle { get; set; } = "Insert image";
    
    [Parameter]
    public string InsertText { get; set; } = "Insert";
    
    [Parameter]
    public string UrlLabel { get; set; } = "URL";
    
    [Parameter]
    public string SelectedTextLabel { get; set; } = "Selected text:";
    
    [Parameter]
    public string LinkTextLabel { get; set; } = "Link text (optional)";
    
    [Parameter]
    public string TextToDisplayPlaceholder { get; set; } = "Text to display";
    
    [Parameter]
    public string TargetLabel { get; set; } = "Target";
    
    [Parameter]
    public string RelLabel { get; set; } = "Rel";
    
    [Parameter]
    public string SameWindowText { get; set; } = "Same window";
    
    [Parameter]
    public string NewTabText { get; set; } = "New tab";
    
    [Parameter]
    public string SameWindowSelfText { get; set; } = "Same window (_self)";
    
    [Parameter]
    public string ParentFrameText { get; set; } = "Parent frame";
    
    [Parameter]
    public string TopFrameText { get; set; } = "Top frame";
    
    [Parameter]
    public string ImageUrlLabel { get; set; } = "Image URL";
    
    [Parameter]
    public string AltTextLabel { get; set; } = "Alt text (optional)";
    
    [Parameter]
    public string DescribeImagePlaceholder { get; set; } = "Describe the image";
    
    [Parameter]
    public string WidthLabel { get; set; } = "Width (optional)";
    
    [Parameter]
    public string HeightLabel { get; set; } = "Height (optional)";
    
    [Parameter]
    public string? CancelText { get; set; }
    
    [Parameter]
    public string? ApplyText { get; set; }

    /// <summary>
    /// The _previous fields hold the last values sent to the script, and OnParametersSetAsync
    /// compares against them so an unchanged parameter causes no interop call. OnEditorChangeAsync
    /// also updates _previousValue, so the editor's own edit coming back as Value does not reset
    /// the content.
    /// </summary>
    private string? _previousValue;
    private bool _previousReadOnly;
    private bool _previousDisabled;
    private bool _previousRightToLeft;
    private SbPasteCleanupOptions? _previousPasteCleanupOptions;
    private IRteToolbarService? _toolbarService;
    /// <summary>
    /// Null until the toolbar service has been found and queried.
    /// </summary>
    private List<RteToolbarContributedItem>? _contributedToolbarItems;

    /// <summary>
    /// Setup runs only on the first render because the container ElementReference exists only after
    /// rendering. Contributors load before the editor starts. The extra render at the end redraws
    /// the toolbar with contributed items, since the first render had none.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            _editorInterop = new SbEditorInterop(JSRuntime);
            if (UseToolbarContributors)
            {
                await InitializeToolbarContributorsAsync();
            }
            await InitializeEditorAsync();
            if (UseToolbarContributors && _contributedToolbarItems != null)
            {
                await InvokeAsync(StateHasChanged);
            }
        }
    }

    private async Task InitializeToolbarContributorsAsync()
    {
        // GetService returns null when no service is registered, leaving both contributed
        // collections at their initial values.
        _toolbarService = ServiceProvider.GetService(typeof(IRteToolbarService)) as IRteToolbarService;
        if (_toolbarService != null)
        {
            _contributedToolbarItems = await _toolbarService.GetToolbarItemsAsync(_editorId, IncludeDefaultToolbarItems);
            List<RteToolbarContributedItem> contributedItems = await _toolbarService.GetContributedItemsAsync(_editorId);
            // Items without OnClickAsync are left out, so their clicks fall through to the dialog,
            // action and format handling in OnToolbarClickAsync.
            _contributedItemsMap = contributedItems.Where(item => item.OnClickAsync != null).ToDictionary(item => item.Id, item => item);
        }
    }

    /// <summary>
    /// Returns at once until the editor has started; the first parameters arrive before any render.
    /// InitializeEditorAsync then records the current values as the baseline, and each setting
    /// after that is sent only when it differs from what was last sent.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (!_initialized || _editorInterop == null || string.IsNullOrEmpty(_editorId)) {
            return;
        }
        if (Value != _previousValue) {
            _previousValue = Value;
            // A null Value clears the editor by sending an empty string.
            await _editorInterop.SetContentAsync(_editorId, Value ?? "", Mode);
        }
        if (ReadOnly != _previousReadOnly || Disabled != _previousDisabled) {
            _previousReadOnly = ReadOnly;
            _previousDisabled = Disabled;
            // ReadOnly and Disabled are merged into one enabled flag, so the editor is editable
            // only when both are false.
            await _editorInterop.SetEnabledAsync(_editorId, !ReadOnly && !Disabled);
        }
        // EffectiveRightToLeft can change through the culture as well as the parameter, but it is
        // rechecked only when parameters are set.
        if (EffectiveRightToLeft != _previousRightToLeft) {
            _previousRightToLeft = EffectiveRightToLeft;
            await _editorInterop.SetDirectionAsync(_editorId, EffectiveRightToLeft ? "rtl" : "ltr");
        }
        if (PasteCleanupOptions != _previousPasteCleanupOptions) {
            _previousPasteCleanupOptions = PasteCleanupOptions;
            await _editorInterop.SetPasteCleanupOptionsAsync(_editorId, PasteCleanupOptions ?? SbPasteCleanupOptions.Default);
        }
    }
    
    private ElementReference _editorContainer;
    private SbEditorInterop? _editorInterop;
    private DotNetObjectReference<SbRichTextEditor>? _dotNetRef;
    private string? _editorId;
    private bool _initialized;
    private int _wordCount;
    private int _charCount;
    private bool _linkDialogOpen;
    private string _linkUrl = "";
    private string _linkText = "";
    private string _linkTarget = "";
    private string _linkRel = "";
    private bool _linkHasSelection;
    private string _linkSelectionText = "";
    private bool _imageDialogOpen;
    private string _imageUrl = "";
    private string _imageAlt = "";
    private string _imageWidth = "";
    private string _imageHeight = "";

    /// <summary>
    /// Creates the script editor in the container with the current settings and a .NET reference
    /// for callbacks. If the script returns no id, _initialized stays false and the other interop
    /// paths here return early. On success the current parameters become the baseline for change
    /// checks. Initial content is sent only when Value is non-empty.
    /// </summary>
    private async Task InitializeEditorAsync()
    {
        if (_initialized || _editorInterop == null) {
            return;
        }
        SbEditorOptions options = new SbEditorOptions
        {
            Placeholder = Placeholder,
            ReadOnly = (ReadOnly || Disabled),
            Theme = "snow",
            Direction = (EffectiveRightToLeft ? "rtl" : "ltr"),
            PasteCleanup = (PasteCleanupOptions ?? SbPasteCleanupOptions.Default)
        };
        // The script calls back through this reference, and DisposeAsync releases it after the
        // editor is destroyed.
        _dotNetRef = DotNetObjectReference.Create(this);
        _editorId = await _editorInterop.InitializeEditorAsync(_editorContainer, _dotNetRef, options);
        if (string.IsNullOrEmpty(_editorId)) {
            return;
        }
        _initialized = true;
        _previousValue = Value;
        _previousReadOnly = ReadOnly;
        _previousDisabled = Disabled;
        _previousRightToLeft = EffectiveRightToLeft;
        _previousPasteCleanupOptions = PasteCleanupOptions;
        if (!string.IsNullOrEmpty(Value)) {
            await _editorInterop.SetContentAsync(_editorId, Value, Mode);
        }
        // Right-to-left editors also get right alignment at startup, matching what
        // GetSelectFormatValueDefault shows for an unset align.
        if (EffectiveRightToLeft) {
            await _editorInterop.FormatAsync(_editorId, "align", "right");
        }
    }

    /// <summary>
    /// Picks the first non-empty source: explicit ToolbarItems, then contributed items when
    /// contributors are on. Otherwise it builds a new built-in list on each call, with separators
    /// between groups.
    /// </summary>
    private IReadOnlyList<SbEditorToolbarItem> GetToolbarItems() {
        if (ToolbarItems != null && ToolbarItems.Count > 0) {
            return ToolbarItems;
        }
        if (UseToolbarContributors && _contributedToolbarItems != null && _contributedToolbarItems.Count > 0) {
            return _contributedToolbarItems;
        }
        return new List<SbEditorToolbarItem>
        {
            SbEditorToolbarItem.Undo,
            SbEditorToolbarItem.Redo,
            SbEditorToolbarItem.Separator,
            SbEditorToolbarItem.Header,
            SbEditorToolbarItem.Separator,
            SbEditorToolbarItem.Bold,
            SbEditorToolbarItem.Italic,
            SbEditorToolbarItem.Underline,
            SbEditorToolbarItem.Strike,
            SbEditorToolbarItem.Separator,
            SbEditorToolbarItem.OrderedList,
            SbEditorToolbarItem.BulletList,
            SbEditorToolbarItem.Separator,
            SbEditorToolbarItem.Align,
            SbEditorToolbarItem.Separator,
            SbEditorToolbarItem.Link,
            SbEditorToolbarItem.Image,
            SbEditorToolbarItem.Separator,
            SbEditorToolbarItem.Blockquote,
            SbEditorToolbarItem.CodeBlock,
            SbEditorToolbarItem.Separator,
            SbEditorToolbarItem.Clean
        };
    }

    /// <summary>
    /// Dispatches a click in a fixed order where the first match wins: contributed handler, link
    /// dialog, image dialog, named CustomAction, then a plain format with the item's FormatValue.
    /// An unrecognised CustomAction does nothing, as does an item with neither CustomAction nor
    /// Format.
    /// </summary>
    private async Task OnToolbarClickAsync(SbEditorToolbarItem item) {
        if (_editorInterop == null || string.IsNullOrEmpty(_editorId)) {
            return;
        }
        if (_contributedItemsMap.TryGetValue(item.Id, out var contributedItem) && contributedItem.OnClickAsync != null)
        {
            RteToolbarActionContext context = CreateActionContext();
            // _toolbarService is set whenever the map has entries, because the map is filled only
            // after the service was found.
            await _toolbarService!.ExecuteItemActionAsync(contributedItem, context);
            return;
        }
        if (item.Format == "link")
        {
            await OpenLinkDialogAsync();
            return;
        }
        if (item.Format == "image")
        {
            await OpenImageDialogAsync();
            return;
        }
        if (!string.IsNullOrEmpty(item.CustomAction))
        {
            switch (item.CustomAction)
            {
                case "undo": await _editorInterop.UndoAsync(_editorId); break;
                case "redo": await _editorInterop.RedoAsync(_editorId); break;
                case "clean": await _editorInterop.ClearFormattingAsync(_editorId); break;
            }
            return;
        }
        if (!string.IsNullOrEmpty(item.Format))
        {
            await _editorInterop.FormatAsync(_editorId, item.Format!, item.FormatValue);
        }
    }

    /// <summary>
    /// Prefills the dialog from the selection. With selected text, the link wraps that text and the
    /// text field is not used. An existing link format on the selection becomes the URL field,
    /// along with its target and rel.
    /// </summary>
    private async Task OpenLinkDialogAsync() {
        if (_editorInterop == null || string.IsNullOrEmpty(_editorId)) {
            return;
        }
        string text = await _editorInterop.GetSelectionTextAsync(_editorId);
        Dictionary<string, object?> formats = await _editorInterop.GetFormatAsync(_editorId);
        _linkHasSelection = !string.IsNullOrEmpty(text);
        _linkSelectionText = text ?? "";
        // A link value that is not a string, is the string "true" or is blank gives an empty URL
        // field; any other string, such as an existing link address, is kept.
        _linkUrl = (formats.TryGetValue("link", out var urlVal) && urlVal is string urlStr && urlStr != "true" && !string.IsNullOrWhiteSpace(urlStr) ? urlStr : "");
        _linkTarget = (formats.TryGetValue("target", out var targetVal) && targetVal is string targetStr ? targetStr : "");
        _linkRel = (formats.TryGetValue("rel", out var relVal) && relVal is string relStr ? relStr : "");
        _linkText = "";
        _linkDialogOpen = true;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Keeps the flag in step when the dialog component itself opens or closes.
    /// </summary>
    private async Task OnLinkDialogOpenChanged(bool open) {
        _linkDialogOpen = open;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Closing for any reason only clears the flag; no render is requested here.
    /// </summary>
    private Task OnLinkDialogClose(SbDialogCloseReason reason) {
        _linkDialogOpen = false;
        return Task.CompletedTask;
    }

    private async Task CloseLinkDialogAsync() {
        _linkDialogOpen = false;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Does nothing while the URL is blank, leaving the dialog and its fields as they are. Blank
    /// target and rel are sent as null. All fields reset after the insert, so the next dialog opens
    /// empty.
    /// </summary>
    private async Task ApplyLinkAsync() {
        if (_editorInterop == null || string.IsNullOrEmpty(_editorId)) {
            return;
        }
        string url = _linkUrl?.Trim() ?? "";
        if (string.IsNullOrEmpty(url)) {
            return;
        }
        // Text is sent only when there was no selection. For example, link text "  Docs " with no
        // selection sends "Docs"; with a selection, null is sent.
        string text = (_linkHasSelection ? null : _linkText?.Trim());
        string target = (string.IsNullOrWhiteSpace(_linkTarget) ? null : _linkTarget.Trim());
        string rel = (string.IsNullOrWhiteSpace(_linkRel) ? null : _linkRel.Trim());
        await _editorInterop.InsertLinkAsync(_editorId, url, text, target, rel);
        _linkDialogOpen = false;
        _linkUrl = "";
        _linkText = "";
        _linkTarget = "";
        _linkRel = "";
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Unlike the link dialog, nothing is read from the selection: all fields reset and the dialog
    /// opens.
    /// </summary>
    private async Task OpenImageDialogAsync() {
        if (_editorInterop == null || string.IsNullOrEmpty(_editorId)) {
            return;
        }
        _imageUrl = "";
        _imageAlt = "";
        _imageWidth = "";
        _imageHeight = "";
        _imageDialogOpen = true;
        await InvokeAsync(StateHasChanged);
    }

    private async Task OnImageDialogOpenChanged(bool open) {
        _imageDialogOpen = open;
        await InvokeAsync(StateHasChanged);
    }

    private Task OnImageDialogClose(SbDialogCloseReason reason) {
        _imageDialogOpen = false;
        return Task.CompletedTask;
    }

    private async Task CloseImageDialogAsync() {
        _imageDialogOpen = false;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// A file chosen in the image dialog goes to the host's OnImageUpload; the answer's Url and
    /// Alt fill the dialog's fields and are inserted as any image is.
    /// </summary>
    private async Task OnImageFileChosenAsync(InputFileChangeEventArgs e) {
        var result = await OnImageUpload!(e.File);
        _imageUrl = result.Url ?? "";
        // A null Alt from the upload keeps whatever alt text was already typed.
        _imageAlt = result.Alt ?? _imageAlt;
    }

    /// <summary>
    /// Follows the same pattern as ApplyLinkAsync: a blank URL does nothing, and blank alt, width
    /// and height go as null. Width and height are sent as the trimmed strings typed, without
    /// parsing.
    /// </summary>
    private async Task ApplyImageAsync() {
        if (_editorInterop == null || string.IsNullOrEmpty(_editorId)) {
            return;
        }
        string url = _imageUrl?.Trim() ?? "";
        if (string.IsNullOrEmpty(url)) {
            return;
        }
        string alt = (string.IsNullOrWhiteSpace(_imageAlt) ? null : _imageAlt.Trim());
        string width = (string.IsNullOrWhiteSpace(_imageWidth) ? null : _imageWidth.Trim());
        string height = (string.IsNullOrWhiteSpace(_imageHeight) ? null : _imageHeight.Trim());
        await _editorInterop.InsertImageAsync(_editorId, url, alt, width, height);
        _imageDialogOpen = false;
        _imageUrl = "";
        _imageAlt = "";
        _imageWidth = "";
        _imageHeight = "";
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Builds the callbacks a contributed item's action receives. Each delegate reads
    /// _editorInterop when invoked, not when the context is built, and the getters return null when
    /// there is no bridge. GetHtmlAsync always asks for HTML, whatever Mode is.
    /// </summary>
    private RteToolbarActionContext CreateActionContext() {
        return new RteToolbarActionContext(_editorId, ServiceProvider)
        {
            InsertHtmlAsync = async (string html) => {
                if (_editorInterop != null) {
                    await _editorInterop.InsertHtmlAsync(_editorId!, html);
                }
            },
            InsertImageAsync = async (string url, string? alt) => {
                if (_editorInterop != null) {
                    await _editorInterop.InsertImageAsync(_editorId!, url, alt);
                }
            },
            InsertLinkAsync = async (string url, string? text) => {
                if (_editorInterop != null) {
                    await _editorInterop.InsertLinkAsync(_editorId!, url, text);
                }
            },
            GetHtmlAsync = async () => {
                if (_editorInterop != null) {
                    return await _editorInterop.GetContentAsync(_editorId!, SbEditorMode.Html);
                }
                return null;
            },
            GetSelectionAsync = async () => {
                if (_editorInterop != null) {
                    return await _editorInterop.GetSelectionTextAsync(_editorId!);
                }
                return null;
            }
        };
    }

    /// <summary>
    /// Converts the select's string value into the type the script expects. Empty, "false" or
    /// "False" become false, which removes the format, and "true" or "True" become true. Whole
    /// numbers become int, and anything else stays a string. For example, a header value "2" sends
    /// int 2, and a null value reaches default and is sent as null.
    /// </summary>
    private async Task OnSelectFormatAsync(string? format, ChangeEventArgs e) {
        if (_editorInterop == null || string.IsNullOrEmpty(_editorId)) {
            return;
        }
        string value = e.Value?.ToString();
        object formatValue;
        switch (value)
        {
            default:
                if (int.TryParse(value, out var number))
                {
                    formatValue = number;
                }
                else
                {
                    formatValue = value;
                }

                break;
            case "":
            case "false":
            case "False":
                formatValue = false;
                break;
            case "true":
            case "True":
                formatValue = true;
                break;
        }
        await _editorInterop.FormatAsync(_editorId, format!, formatValue);
    }

    /// <summary>
    /// A LabelKey is looked up in the localizer L and wins over Label; with neither, the label is
    /// empty.
    /// </summary>
    private string GetOptionLabel(SbEditorToolbarOption option) {
        if (!string.IsNullOrEmpty(option.LabelKey)) {
            return L[option.LabelKey];
        }
        return option.Label ?? "";
    }

    /// <summary>
    /// A missing or null value means inactive, and booleans give their own flag. Any other value
    /// counts as active unless it is an empty string. That includes a link address, a number kept
    /// as JsonElement, or a Null JsonElement mapped to false.
    /// </summary>
    private bool IsFormatActive(string? format) {
        if (string.IsNullOrEmpty(format)) {
            return false;
        }
        if (!_activeFormats.TryGetValue(format, out var value) || value == null) {
            return false;
        }
        // The selection callback delivers JsonElement values; they are unwrapped so that false and
        // an empty string count as inactive.
        if (value is JsonElement json) {
            value = json.ValueKind switch {
                JsonValueKind.True => true,
                JsonValueKind.False or JsonValueKind.Null => false,
                JsonValueKind.String => json.GetString(),
                _ => value
            };
        }
        if (value is bool isActive)
        {
            return isActive;
        }
        return value is not string text || !string.IsNullOrEmpty(text);
    }

    /// <summary>
    /// Returns the option value the select should show for the current selection; items without
    /// Options or Format give an empty string. JSON values are unwrapped so ToString matches option
    /// values. For example, a header level arriving as JSON number 2 becomes "2", and JSON true
    /// becomes "True".
    /// </summary>
    private string GetSelectFormatValue(SbEditorToolbarItem item)
    {
        if (item.Options == null || string.IsNullOrEmpty(item.Format))
            return "";
        if (!_activeFormats.TryGetValue(item.Format, out var value))
            return GetSelectFormatValueDefault(item, null);
        if (value is JsonElement jsonEl)
        {
            object? unwrapped;
            switch (jsonEl.ValueKind)
            {
                case JsonValueKind.False:
                    unwrapped = false;
                    break;
                case JsonValueKind.True:
                    unwrapped = true;
                    break;
                case JsonValueKind.String:
                    unwrapped = jsonEl.GetString();
                    break;
                case JsonValueKind.Number:
                    // Integers become int so they print as "2" rather than in double form; other
                    // numbers stay double.
                    unwrapped = jsonEl.TryGetInt32(out var number) ? number : (object)jsonEl.GetDouble();
                    break;
                default:
                    unwrapped = value;
                    break;
            }
            value = unwrapped;
        }
        return GetSelectFormatValueDefault(item, value);
    }

    /// <summary>
    /// Maps unset values to the "none" option, "False", for align, font and header. For align,
    /// "False" also counts as unset, and under right-to-left it shows "right" to match the startup
    /// alignment. Examples: align unset and RTL gives "right", header null gives "False", header 2
    /// gives "2".
    /// </summary>
    private string GetSelectFormatValueDefault(SbEditorToolbarItem item, object? value) {
        string text = value?.ToString() ?? "";
        if (item.Id == "align") {
            bool isUnset = string.IsNullOrEmpty(text) || text == "False";
            if (isUnset && EffectiveRightToLeft) {
                return "right";
            }
            if (isUnset) {
                return "False";
            }
        }
        if (item.Id == "font" && string.IsNullOrEmpty(text)) {
            return "False";
        }
        if (item.Id == "header" && string.IsNullOrEmpty(text)) {
            return "False";
        }
        return text;
    }

    /// <summary>
    /// Called by the script after an edit, with both HTML and text. The reported value follows
    /// Mode: Markdown needs a second round trip and falls back to HTML when that returns null.
    /// _previousValue is set before Value, so the next OnParametersSetAsync sees no change and does
    /// not push the content back.
    /// </summary>
    [JSInvokable]
    public async Task OnEditorChangeAsync(string? html, string? text) {
        string editorValue;
        switch (Mode)
        {
            case SbEditorMode.Html:
                editorValue = html;
                break;
            case SbEditorMode.PlainText:
                editorValue = text;
                break;
            case SbEditorMode.Markdown:
                editorValue = await GetMarkdownContentAsync() ?? html;
                break;
            default:
                editorValue = html;
                break;
        }
        _previousValue = editorValue;
        Value = editorValue;
        // Counts come from the plain text. Characters include whitespace and line breaks. Words
        // are runs between space, newline or carriage return, so tabs do not split them. Example:
        // "Hello  world\n" gives 13 characters and 2 words.
        _charCount = text?.Length ?? 0;
        _wordCount = (string.IsNullOrWhiteSpace(text) ? 0 : text.Split(new[] { ' ', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries).Length);
        // ValueChanged fires before OnChange, both with the same value, and the re-render then
        // updates the counters.
        await ValueChanged.InvokeAsync(Value);
        await OnChange.InvokeAsync(Value);
        StateHasChanged();
    }

    /// <summary>
    /// Replaces the whole format map, with null becoming empty, and re-renders so toolbar active
    /// states and selects follow the cursor.
    /// </summary>
    [JSInvokable]
    public void OnSelectionChange(Dictionary<string, object?> formats) {
        _activeFormats = formats ?? new Dictionary<string, object?>();
        StateHasChanged();
    }

    [JSInvokable]
    public async Task OnEditorFocusAsync() {
        await OnFocus.InvokeAsync();
    }

    [JSInvokable]
    public async Task OnEditorBlurAsync() {
        await OnBlur.InvokeAsync();
    }

    /// <summary>
    /// These getters return null before the editor has started, or when starting returned no id.
    /// GetMarkdownContentAsync is also what OnEditorChangeAsync uses in Markdown mode.
    /// </summary>
    public async Task<string?> GetHtmlAsync() {
        if (_editorInterop == null || string.IsNullOrEmpty(_editorId)) {
            return null;
        }
        return await _editorInterop.GetContentAsync(_editorId, SbEditorMode.Html);
    }

    public async Task<string?> GetMarkdownContentAsync() {
        if (_editorInterop == null || string.IsNullOrEmpty(_editorId)) {
            return null;
        }
        return await _editorInterop.GetContentAsync(_editorId, SbEditorMode.Markdown);
    }

    public async Task<string?> GetPlainTextAsync() {
        if (_editorInterop == null || string.IsNullOrEmpty(_editorId)) {
            return null;
        }
        return await _editorInterop.GetContentAsync(_editorId, SbEditorMode.PlainText);
    }

    /// <summary>
    /// mode only says how to read content, while the value read back uses Mode. For example,
    /// Markdown set into an Html-mode editor comes back as HTML in Value. Unlike an edit, this
    /// raises no OnChange and leaves the counters unchanged.
    /// </summary>
    public async Task SetContentAsync(string content, SbEditorMode? mode = null) {
        if (_editorInterop == null || string.IsNullOrEmpty(_editorId)) {
            return;
        }
        await _editorInterop.SetContentAsync(_editorId, content, (mode ?? Mode));
        // The script sets content silently, so no edit reports it: the new content is read back
        // in the editor's Mode and the bound Value follows at once.
        var value = await _editorInterop.GetContentAsync(_editorId, Mode);
        _previousValue = value;
        Value = value;
        await ValueChanged.InvokeAsync(Value);
    }

    public async Task FocusAsync() {
        if (_editorInterop == null || string.IsNullOrEmpty(_editorId)) {
            return;
        }
        await _editorInterop.FocusAsync(_editorId);
    }

    /// <summary>
    /// Inserts directly, without the dialog; Value is not updated here.
    /// </summary>
    public async Task InsertImageAsync(string url, string? alt = null, string? width = null, string? height = null) {
        if (_editorInterop == null || string.IsNullOrEmpty(_editorId)) {
            return;
        }
        await _editorInterop.InsertImageAsync(_editorId, url, alt, width, height);
    }

    /// <summary>
    /// Example: Disabled and right-to-left with Class "wide" gives "sb-editor sb-editor--disabled
    /// sb-editor--rtl wide".
    /// </summary>
    private string GetContainerClass() {
        var classes = new List<string> { "sb-editor" };
        if (Disabled) {
            classes.Add("sb-editor--disabled");
        }
        if (ReadOnly) {
            classes.Add("sb-editor--readonly");
        }
        if (EffectiveRightToLeft) {
            classes.Add("sb-editor--rtl");
        }
        if (!string.IsNullOrEmpty(Class)) {
            classes.Add(Class);
        }
        return string.Join(" ", classes);
    }

    /// <summary>
    /// Height is inserted as given. For example, the default "300px" gives "--sb-editor-height:
    /// 300px;".
    /// </summary>
    private string? GetContainerStyle() {
        if (string.IsNullOrEmpty(Height)) {
            return null;
        }
        return "--sb-editor-height: " + Height + ";";
    }

    /// <summary>
    /// The script editor is destroyed before the bridge is disposed. Each step has its own try, so
    /// a failure in the first does not skip the second, and every exception, including a
    /// disconnected circuit, is swallowed. The .NET reference is released last, once the script
    /// editor is gone.
    /// </summary>
    public async ValueTask DisposeAsync() {
        if (_editorInterop != null) {
            if (!string.IsNullOrEmpty(_editorId)) {
                try {
                    await _editorInterop.DestroyEditorAsync(_editorId);
                } catch (JSDisconnectedException) {
                } catch (ObjectDisposedException) {
                } catch {
                }
            }
            try {
                await _editorInterop.DisposeAsync();
            } catch (JSDisconnectedException) {
            } catch (ObjectDisposedException) {
            } catch {
            }
        }
        _dotNetRef?.Dispose();
    }
}
