using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using ValdeRa.VelneNix.Forms;

namespace ValdeRa.VelneNix.Interop;

/// <summary>
/// Calls the library's editor module (wwwroot/velnenix-editor.js), which keeps one editor per
/// container by id. The module is imported on first use and released in DisposeAsync.
/// </summary>
public sealed class SbEditorInterop : IAsyncDisposable
{
    private const string ModulePath = "./_content/ValdeRa.VelneNix/velnenix-editor.js";

    private readonly IJSRuntime _jsRuntime;
    private IJSObjectReference? _module;

    public SbEditorInterop(IJSRuntime jsRuntime)
    {
        _jsRuntime = jsRuntime;
    }

    private async ValueTask<IJSObjectReference> ModuleAsync() =>
        _module ??= await _jsRuntime.InvokeAsync<IJSObjectReference>("import", ModulePath);

    private async Task InvokeVoidAsync(string identifier, params object?[] args) =>
        await (await ModuleAsync()).InvokeVoidAsync(identifier, args);

    private async Task<T> InvokeAsync<T>(string identifier, params object?[] args) =>
        await (await ModuleAsync()).InvokeAsync<T>(identifier, args);

    /// <summary>Creates an editor in the container and answers its id.</summary>
    public Task<string?> InitializeEditorAsync<T>(ElementReference container, DotNetObjectReference<T> dotNetRef, SbEditorOptions options) where T : class =>
        InvokeAsync<string?>("initialize", container, dotNetRef, options);

    public Task SetContentAsync(string editorId, string content, SbEditorMode mode) =>
        InvokeVoidAsync("setContent", editorId, content, mode.ToString());

    public Task<string?> GetContentAsync(string editorId, SbEditorMode mode) =>
        InvokeAsync<string?>("getContent", editorId, mode.ToString());

    /// <summary>Applies a format to the selection; a true value on an active format removes it.</summary>
    public Task FormatAsync(string editorId, string format, object? value) =>
        InvokeVoidAsync("format", editorId, format, value);

    /// <summary>
    /// The formats at the selection, such as { "bold": true, "link": "https://…" }, with strings,
    /// booleans and numbers as .NET values; anything else stays a JsonElement.
    /// </summary>
    public async Task<Dictionary<string, object?>> GetFormatAsync(string editorId)
    {
        var formats = await InvokeAsync<Dictionary<string, JsonElement>?>("getFormat", editorId) ?? [];
        return formats.ToDictionary(format => format.Key, format => format.Value.ValueKind switch
        {
            JsonValueKind.String => format.Value.GetString(),
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            JsonValueKind.Number => format.Value.TryGetInt32(out var number) ? number : format.Value.GetDouble(),
            JsonValueKind.Null or JsonValueKind.Undefined => null,
            _ => (object?)format.Value
        });
    }

    public Task ClearFormattingAsync(string editorId) => InvokeVoidAsync("clearFormatting", editorId);

    public async Task<string> GetSelectionTextAsync(string editorId) =>
        await InvokeAsync<string?>("getSelectionText", editorId) ?? "";

    /// <summary>Links the selection, or inserts the text (the URL when empty) as a link.</summary>
    public Task InsertLinkAsync(string editorId, string url, string? text, string? target = null, string? rel = null) =>
        InvokeVoidAsync("insertLink", editorId, url, text, target, rel);

    public Task InsertImageAsync(string editorId, string url, string? alt, string? width = null, string? height = null) =>
        InvokeVoidAsync("insertImage", editorId, url, alt, width, height);

    public Task InsertHtmlAsync(string editorId, string html) => InvokeVoidAsync("insertHtml", editorId, html);

    public Task UndoAsync(string editorId) => InvokeVoidAsync("undo", editorId);

    public Task RedoAsync(string editorId) => InvokeVoidAsync("redo", editorId);

    public Task SetEnabledAsync(string editorId, bool enabled) => InvokeVoidAsync("setEnabled", editorId, enabled);

    /// <summary>"ltr" or "rtl".</summary>
    public Task SetDirectionAsync(string editorId, string direction) => InvokeVoidAsync("setDirection", editorId, direction);

    public Task SetPasteCleanupOptionsAsync(string editorId, SbPasteCleanupOptions options) =>
        InvokeVoidAsync("setPasteCleanupOptions", editorId, options);

    public Task FocusAsync(string editorId) => InvokeVoidAsync("focus", editorId);

    public Task DestroyEditorAsync(string editorId) => InvokeVoidAsync("destroy", editorId);

    public async ValueTask DisposeAsync()
    {
        if (_module is not null)
            await _module.DisposeAsync();
    }
}
