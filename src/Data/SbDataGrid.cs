/*
 * Renders a generic Blazor table of TItem rows with sorting, per-column filters, paging, row
 * selection, expandable detail rows, inline editing, keyboard navigation, frozen and resizable
 * columns, and CSV export. Columns are held in _columns through AddColumn. Every reload goes
 * through RefreshDataAsync, which either filters, sorts and pages Items in memory or hands an
 * SbDataRequest to ItemsProvider, and leaves the visible rows in _displayItems. Rendering reads
 * that list together with shared state: selected and expanded keys, the single sort, the filter
 * map and the edit clone. Event handlers change that state, raise the matching EventCallback and
 * reload. Column resizing is a round trip in which StartColumnResize hands a DotNetObjectReference
 * to script, and script calls the two JSInvokable methods back.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using ValdeRa.VelneNix.Components.Actions;
using ValdeRa.VelneNix.Components.Common;
using ValdeRa.VelneNix.Components.Forms;
using ValdeRa.VelneNix.Contracts.Data;
using ValdeRa.VelneNix.Localization;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace ValdeRa.VelneNix.Components.Data;

/// <summary>
/// Implements IAsyncDisposable so the DotNetObjectReference handed to script for column resizing
/// can be released when the component goes away.
/// </summary>
public class SbDataGrid<TItem> : ComponentBase, IAsyncDisposable
{
    // ─────────────────────────────────────────
    // Internal fields
    // ─────────────────────────────────────────
    private List<SbColumn<TItem>> _columns = [];
    /// <summary>
    /// Rows the body renders. In paged client mode this is one page of the filtered, sorted list;
    /// when virtualized or unpaged it is the whole list; in server mode it is whatever the provider
    /// returned. Keyboard focus, select-all and current-view export all index into this list.
    /// </summary>
    private List<TItem> _displayItems = [];
    /// <summary>
    /// Holds the same rows paired with their position, and is filled only when virtualization is
    /// on. Each virtualized row therefore still knows its absolute index for striping,
    /// aria-rowindex and edit lookups.
    /// </summary>
    private List<(TItem Item, int Index)> _virtualizedItems = [];
    /// <summary>
    /// Stores keys from GetItemKey rather than items, so a selection survives reloads that create
    /// new item instances as long as each item's key stays the same.
    /// </summary>
    private HashSet<string> _selectedKeys = [];
    /// <summary>
    /// At most one sort is held. Its Field must equal a registered column's Field for client-side
    /// sorting to take effect.
    /// </summary>
    private SbSort? _currentSort;
    /// <summary>
    /// A 1-based aria column index that also counts the expand and selection columns. It matches
    /// the aria-colindex values written on headers and cells.
    /// </summary>
    private int _focusedColIndex = 1;
    /// <summary>
    /// Keyed by column field, so each column carries at most one filter and setting a new one
    /// replaces the old.
    /// </summary>
    private Dictionary<string, SbFilter> _activeFilters = [];
    /// <summary>
    /// Keys of rows whose detail row is open. The whole set is replaced whenever the
    /// ExpandedRowKeys parameter is supplied.
    /// </summary>
    private HashSet<string> _expandedRows = [];
    /// <summary>
    /// Key of the row in edit mode, or null when nothing is being edited. IsEditing and
    /// IsEditingRow both read it.
    /// </summary>
    private string? _editingRowKey;
    /// <summary>
    /// Field of the single cell being edited in Cell mode. Null means the edit covers every
    /// editable column of the row.
    /// </summary>
    private string? _editingColumnField;
    /// <summary>
    /// Pairs the original item with its clone, the key, the row index and a new-row flag. In server
    /// mode SaveEditAsync and CancelEditAsync use its RowIndex to find the original.
    /// </summary>
    private SbRowEditContext<TItem>? _currentEditContext;
    /// <summary>
    /// Shallow clone that the editors write into, so the source item is not touched until a save
    /// copies the values back.
    /// </summary>
    private TItem? _editingItem;
    /// <summary>
    /// Wraps the clone and is cascaded to descendants. A new one is created on each edit start, and
    /// it is cleared with the rest of the edit state.
    /// </summary>
    private EditContext? _gridEditContext;
    private ElementReference _gridRef;
    private Dictionary<string, ElementReference> _headerRefs = [];
    /// <summary>
    /// Zero-based index into _displayItems of the row that gets tabindex 0 and the focused class.
    /// </summary>
    private int _focusedRowIndex = 0;
    /// <summary>
    /// Text of the polite live region. AnnounceToScreenReader sets it and clears it again shortly
    /// afterwards.
    /// </summary>
    private string? _screenReaderAnnouncement;
    /// <summary>
    /// Sequence number of the latest announcement. A delayed clear compares against it to tell
    /// whether a newer message has replaced its own.
    /// </summary>
    private int _announcementCount;
    /// <summary>
    /// Widths in pixels set by dragging, keyed by column field. They take precedence over a
    /// column's declared Width in styles and in frozen-offset sums.
    /// </summary>
    private Dictionary<string, int> _columnWidths = [];
    private string? _resizingColumn;
    /// <summary>
    /// Handle that script uses to call OnColumnResizing and OnColumnResizeComplete. It is created
    /// on the first render and released in DisposeAsync.
    /// </summary>
    private DotNetObjectReference<SbDataGrid<TItem>>? _dotNetRef;
    [Inject]
    private IStringLocalizer<VelneNixResource> L { get; set; } = default!;

    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;

    // ─────────────────────────────────────────
    // Parameters
    // ─────────────────────────────────────────

    /// <summary>Columns — declared via <see cref="SbColumn{TItem}"/> child components.</summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>Client-side items (mutually exclusive with <see cref="ItemsProvider"/>).</summary>
    [Parameter] public IEnumerable<TItem>? Items { get; set; }

    /// <summary>
    /// Server-side items provider. When set, the grid fetches data on demand,
    /// handling sorting, filtering, and pagination server-side.
    /// </summary>
    [Parameter] public Func<SbDataRequest, Task<SbDataResponse<TItem>>>? ItemsProvider { get; set; }

    /// <summary>Page size for pagination. Default: 10.</summary>
    [Parameter] public int PageSize { get; set; } = 10;

    /// <summary>Current page index (0-based) — supports two-way binding.</summary>
    [Parameter] public int PageIndex { get; set; }

    /// <summary>Display the pagination bar below the table.</summary>
    [Parameter] public bool ShowPagination { get; set; } = true;

    /// <summary>Show the page-size dropdown in the pagination bar.</summary>
    [Parameter] public bool ShowPageSizeSelector { get; set; } = true;

    /// <summary>Available page size options. Default: [5, 10, 25, 50, 100].</summary>
    [Parameter] public int[] PageSizeOptions { get; set; } = [5, 10, 25, 50, 100];

    /// <summary>Two-way binding for the current page index.</summary>
    [Parameter] public EventCallback<int> PageIndexChanged { get; set; }

    /// <summary>Two-way binding for the current page size.</summary>
    [Parameter] public EventCallback<int> PageSizeChanged { get; set; }

    /// <summary>Total number of records (server-side pagination).</summary>
    [Parameter] public long TotalCount { get; set; }

    /// <summary>Override the grid density preset.</summary>
    [Parameter] public SbDataGridDensity Density { get; set; } = SbDataGridDensity.Default;

    /// <summary>Enable row hover highlight.</summary>
    [Parameter] public bool Hoverable { get; set; } = true;

    /// <summary>Draw borders around cells.</summary>
    [Parameter] public bool Bordered { get; set; } = true;

    /// <summary>Whether to show per-column filter menus in header cells.</summary>
    [Parameter] public bool ShowColumnFilters { get; set; } = true;

    /// <summary>Show loading state.</summary>
    [Parameter] public bool Loading { get; set; }

    /// <summary>Row selection mode.</summary>
    [Parameter] public SbSelectionMode SelectionMode { get; set; } = SbSelectionMode.None;

    /// <summary>Currently selected keys (two-way bindable via SelectedKeysChanged).</summary>
    [Parameter] public IReadOnlySet<string>? SelectedKeys { get; set; }

    /// <summary>Callback when selection changes.</summary>
    [Parameter] public EventCallback<IReadOnlySet<string>> SelectedKeysChanged { get; set; }

    /// <summary>Callback to get selected items (computed from selected keys).</summary>
    [Parameter] public EventCallback<IReadOnlyList<TItem>> SelectedItemsChanged { get; set; }

    /// <summary>Property path to use as a unique key for each item (default: uses object.GetHashCode). Use this when objects don't implement IEquatable.</summary>
    [Parameter] public Func<TItem, string>? KeySelector { get; set; }

    /// <summary>Custom content displayed when there are no items.</summary>
    [Parameter] public RenderFragment? EmptyTemplate { get; set; }

    /// <summary>Whether to show the filter bar with active filter tags.</summary>
    [Parameter] public bool ShowFilterBar { get; set; } = true;

    /// <summary>Called when a row is clicked.</summary>
    [Parameter] public EventCallback<TItem> OnRowClicked { get; set; }

    /// <summary>Called when sorting changes. Server-side grids should handle this.</summary>
    [Parameter] public EventCallback<SbSort?> OnSortChanged { get; set; }

    /// <summary>Optional CSS class applied to the root element.</summary>
    [Parameter] public string? Class { get; set; }

    /// <summary>Right-to-left layout (mirror row alternation, chevrons, and directional keyboard nav). <c>null</c> = follow culture.</summary>
    [Parameter] public bool? RightToLeft { get; set; }

    /// <summary>
    /// An explicit RightToLeft wins. Null falls back to the current UI culture's text direction, so
    /// a right-to-left culture mirrors arrow keys, chevrons and sticky offsets without setting any
    /// parameter.
    /// </summary>
    private bool EffectiveRightToLeft => RightToLeft ?? CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft;

    /// <summary>Alternate row background color.</summary>
    [Parameter] public bool Striped { get; set; }

    /// <summary>Enable column resizing by dragging column borders.</summary>
    [Parameter] public bool AllowColumnResize { get; set; }

    /// <summary>Called when a column is resized.</summary>
    [Parameter] public EventCallback<(string Field, int Width)> OnColumnResized { get; set; }

    // ─────────────────────────────────────────
    // Row Details (Expandable Rows)
    // ─────────────────────────────────────────

    /// <summary>Template for detail content shown when a row is expanded.</summary>
    [Parameter] public RenderFragment<TItem>? DetailTemplate { get; set; }

    /// <summary>Keys of currently expanded rows (two-way bindable).</summary>
    [Parameter] public IEnumerable<string>? ExpandedRowKeys { get; set; }

    /// <summary>Called when a row's expanded state changes.</summary>
    [Parameter] public EventCallback<(string Key, bool IsExpanded)> OnRowExpandChanged { get; set; }

    // ─────────────────────────────────────────
    // Virtualization
    // ─────────────────────────────────────────

    /// <summary>Enable virtualized scrolling for large datasets.</summary>
    [Parameter] public bool VirtualizationEnabled { get; set; }

    /// <summary>Fixed height of each row in pixels (required for virtualization).</summary>
    [Parameter] public float RowHeight { get; set; } = 48f;

    /// <summary>Number of rows to render above and below visible area.</summary>
    [Parameter] public int OverscanCount { get; set; } = 3;

    /// <summary>Height of the virtualized container (e.g. "400px", "100%").</summary>
    [Parameter] public string? Height { get; set; }

    // ─────────────────────────────────────────
    // Inline Editing
    // ─────────────────────────────────────────

    /// <summary>Editing mode for the grid.</summary>
    [Parameter] public SbEditMode EditMode { get; set; } = SbEditMode.None;

    /// <summary>Called when a row enters edit mode.</summary>
    [Parameter] public EventCallback<SbRowEditEventArgs<TItem>> OnRowEditing { get; set; }

    /// <summary>Called when a row edit is completed (saved).</summary>
    [Parameter] public EventCallback<SbRowEditCompletedEventArgs<TItem>> OnRowEdited { get; set; }

    /// <summary>Called when a row edit is cancelled.</summary>
    [Parameter] public EventCallback<TItem> OnRowEditCancelled { get; set; }

    /// <summary>Called when a cell enters edit mode.</summary>
    [Parameter] public EventCallback<SbCellEditEventArgs<TItem>> OnCellEditing { get; set; }

    /// <summary>Called when a cell edit is completed.</summary>
    [Parameter] public EventCallback<SbCellEditEventArgs<TItem>> OnCellEdited { get; set; }

    /// <summary>Show edit/delete/cancel action buttons in a special column.</summary>
    [Parameter] public bool ShowEditActions { get; set; } = true;

    // ─────────────────────────────────────────
    // Accessibility
    // ─────────────────────────────────────────

    /// <summary>Accessible name for the grid. Required for screen readers.</summary>
    [Parameter] public string? AriaLabel { get; set; }

    /// <summary>Whether to enable keyboard navigation (arrow keys, Enter, Space, Ctrl+A).</summary>
    [Parameter] public bool EnableKeyboardNavigation { get; set; } = true;

    // ─────────────────────────────────────────
    // Server-side Filtering
    // ─────────────────────────────────────────

    /// <summary>Called when filters change (for server-side grid integration).</summary>
    [Parameter] public EventCallback<IReadOnlyList<SbFilter>> OnFiltersChanged { get; set; }

    /// <summary>Gets the current active filters.</summary>
    public IReadOnlyList<SbFilter> ActiveFilters => [.. _activeFilters.Values];

    /// <summary>
    /// Looks only at the rows in _displayItems, which on a paged grid means the current page. An
    /// empty list yields false, so the header checkbox shows unchecked.
    /// </summary>
    private bool IsAllSelected => _displayItems.Any() && _displayItems.All(item => _selectedKeys.Contains(GetItemKey(item)));
    /// <summary>
    /// Any non-null ItemsProvider switches every load, save, cancel and export path to server mode,
    /// even when Items is also set.
    /// </summary>
    private bool IsServerMode => ItemsProvider is not null;
    private bool IsEditing => _editingRowKey is not null;
    /// <summary>
    /// Stays true until the first OnAfterRenderAsync pass has loaded data.
    /// </summary>
    private bool _isFirstRender = true;
    /// <summary>
    /// Set on every parameter update and consumed after the next render, which then reloads data.
    /// </summary>
    private bool _parametersChanged;

    private bool IsEditingRow(string key) => _editingRowKey == key;

    /// <summary>
    /// Both key and field must match. A null _editingColumnField never matches here, while
    /// RenderRow treats a null field as the whole row being edited.
    /// </summary>
    private bool IsEditingCell(string key, string field) => _editingRowKey == key && _editingColumnField == field;

    // ─────────────────────────────────────────
    // Grid-level CSS style attributes
    // ─────────────────────────────────────────

    private string GetContainerStyle()
    {
        // Only a virtualized grid with an explicit Height gets its own scroll box. Virtualize
        // needs a scrollable container of bounded height to work out which rows are visible.
        if (!VirtualizationEnabled || string.IsNullOrEmpty(Height))
            return "";
        return $"height: {Height}; overflow-y: auto;";
    }

    private string GetTableStyle()
    {
        // Fixed layout makes the browser keep declared and resized widths instead of sizing
        // columns to their content. This is the case for virtualized, resizable and frozen-column
        // grids.
        if (VirtualizationEnabled || AllowColumnResize || _columns.Any(c => c.Visible && c.Freeze != SbColumnFreeze.None))
            return "table-layout: fixed;";
        return "";
    }

    /// <summary>
    /// Counts every rendered column. For example, three visible data columns plus detail, selection
    /// and actions give 6. The result feeds aria-colcount, the colspan of the empty and detail
    /// rows, and the upper bound of column navigation.
    /// </summary>
    private int GetTotalColumnCount()
    {
        int count = _columns.Count(c => c.Visible);
        if (DetailTemplate is not null) count++;
        if (SelectionMode != SbSelectionMode.None) count++;
        if (EditMode != SbEditMode.None && ShowEditActions) count++;
        return count;
    }

    protected override void OnInitialized()
    {
        // Sync selected keys from parameter
        if (SelectedKeys is not null)
        {
            // Copies into a private set, so toggling selection never changes the caller's
            // collection.
            _selectedKeys = new HashSet<string>(SelectedKeys);
        }
    }

    protected override void OnParametersSet()
    {
        base.OnParametersSet();
        
        // Track if parameters changed to trigger refresh
        if (SelectedKeys is not null)
        {
            // Runs on every parameter update, so a supplied SelectedKeys replaces any local
            // selection with a fresh copy of the parent's set.
            _selectedKeys = new HashSet<string>(SelectedKeys);
        }
        if (ExpandedRowKeys is not null)
        {
            // Expanded rows follow the same rule. When ExpandedRowKeys is null, the local set is
            // kept as it is.
            _expandedRows = new HashSet<string>(ExpandedRowKeys);
        }
        
        // Every parameter update, whatever changed, schedules a reload after the following render.
        // In server mode that means another ItemsProvider call.
        _parametersChanged = true;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The reference is created once; script receives it only when a column resize starts.
        if (firstRender)
        {
            // Create DotNetObjectReference for JS interop (column resize)
            _dotNetRef = DotNetObjectReference.Create(this);
        }

        // Data loads after rendering rather than in OnInitialized or OnParametersSet, so the very
        // first render shows the empty state. The explicit StateHasChanged then renders the loaded
        // rows. That render does not set parameters, so it does not trigger another reload.
        if (_isFirstRender || _parametersChanged)
        {
            _isFirstRender = false;
            _parametersChanged = false;
            await RefreshDataAsync();
            StateHasChanged();
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Releasing the reference stops script from calling back into this instance. There is
        // nothing else to await.
        _dotNetRef?.Dispose();
        await ValueTask.CompletedTask;
    }

    internal void AddColumn(SbColumn<TItem> column)
    {
        // Ignores a column instance that is already registered, so repeated registration does not
        // add duplicate header and body cells.
        if (!_columns.Contains(column))
            _columns.Add(column);
    }

    // ─────────────────────────────────────────
    // Data Loading
    // ─────────────────────────────────────────

    public async Task RefreshDataAsync()
    {
        // Single entry point for reloads, used after sort, page, filter and save changes. It is
        // public, so a parent can also force a reload.
        if (IsServerMode)
        {
            await LoadServerDataAsync();
        }
        else
        {
            LoadClientData();
        }
    }

    private void LoadClientData()
    {
        // Without Items the grid empties and reports zero rows, which also hides the pagination
        // bar.
        if (Items is null)
        {
            _displayItems = [];
            _virtualizedItems = [];
            TotalCount = 0;
            return;
        }

        // Works on a copy, so filtering and sorting never reorder the caller's sequence.
        var list = Items.ToList();

        // Apply filters
        if (_activeFilters.Any())
        {
            list = ApplyClientFilters(list);
        }

        // Apply sorting
        if (_currentSort is not null && !string.IsNullOrEmpty(_currentSort.Field))
        {
            // If no registered column has the sort field, the sort is skipped and the filtered
            // list keeps its original order.
            var col = _columns.FirstOrDefault(c => c.Field == _currentSort.Field);
            if (col is not null)
            {
                // OrderBy compares the raw column values with the default comparer and is stable,
                // so rows with equal values keep their filtered order.
                list = _currentSort.Direction == SbSortDirection.Ascending
                    ? [.. list.OrderBy(item => col.GetValue(item))]
                    : [.. list.OrderByDescending(item => col.GetValue(item))];
            }
        }

        // Overwrites TotalCount with the filtered count before paging. Pagination therefore sees,
        // for example, 23 matches rather than the 10 rows on the current page.
        TotalCount = list.Count;

        // Store all items for virtualization
        if (VirtualizationEnabled)
        {
            _displayItems = list;
            // Indexes are positions in the full filtered, sorted list, so the 58th row keeps index
            // 57 wherever the scroll position is.
            _virtualizedItems = [.. list.Select((item, index) => (item, index))];
        }
        else
        {
            // Paginate
            if (ShowPagination && PageSize > 0)
            {
                // For example, PageIndex 2 with PageSize 10 skips 20 rows and takes rows 21 to 30.
                // A PageIndex beyond the data yields an empty page rather than an error.
                _displayItems = [.. list.Skip(PageIndex * PageSize).Take(PageSize)];
                _virtualizedItems = [];
            }
            else
            {
                // With pagination off, or with a zero or negative page size, every matching row is
                // shown.
                _displayItems = list;
                _virtualizedItems = [];
            }
        }
    }

    private List<TItem> ApplyClientFilters(List<TItem> items)
    {
        // Each filter narrows the result of the previous one, so active filters combine with AND.
        // A filter whose field matches no registered column is skipped.
        foreach (var filter in _activeFilters.Values)
        {
            var column = _columns.FirstOrDefault(c => c.Field == filter.Field);
            if (column is null) continue;

            items = [.. items.Where(item => MatchesFilter(item, column, filter))];
        }
        return items;
    }

    private bool MatchesFilter(TItem item, SbColumn<TItem> column, SbFilter filter)
    {
        // Operators test the raw column value, not the formatted display text.
        object? value = column.GetValue(item);

        // Equals uses object.Equals, so the filter value must be of the same type as the cell
        // value: an int 5 does not equal a long 5 or the string "5". Between is inclusive at both
        // ends, so 5 passes a range of 1 to 5. Any operator value not listed keeps the row.
        return filter.Operator switch
        {
            SbFilterOperator.IsNull => value is null,
            SbFilterOperator.IsNotNull => value is not null,
            SbFilterOperator.Equals => Equals(value, filter.Value),
            SbFilterOperator.NotEquals => !Equals(value, filter.Value),
            SbFilterOperator.Contains => ContainsString(value, filter.Value),
            SbFilterOperator.StartsWith => StartsWithString(value, filter.Value),
            SbFilterOperator.EndsWith => EndsWithString(value, filter.Value),
            SbFilterOperator.GreaterThan => CompareValues(value, filter.Value) > 0,
            SbFilterOperator.GreaterThanOrEqual => CompareValues(value, filter.Value) >= 0,
            SbFilterOperator.LessThan => CompareValues(value, filter.Value) < 0,
            SbFilterOperator.LessThanOrEqual => CompareValues(value, filter.Value) <= 0,
            SbFilterOperator.Between => CompareValues(value, filter.Value) >= 0
                                        && CompareValues(value, filter.Value2) <= 0,
            SbFilterOperator.In => IsInList(value, filter.Value),
            _ => true
        };
    }

    private static bool ContainsString(object? value, object? filterValue)
    {
        // A null on either side never matches, so the text operators exclude null cells. Matching
        // is done on ToString text, ignoring case ordinally.
        if (value is null || filterValue is null) return false;
        return value.ToString()?.Contains(filterValue.ToString() ?? "",
            StringComparison.OrdinalIgnoreCase) ?? false;
    }

    private static bool StartsWithString(object? value, object? filterValue)
    {
        if (value is null || filterValue is null) return false;
        return value.ToString()?.StartsWith(filterValue.ToString() ?? "",
            StringComparison.OrdinalIgnoreCase) ?? false;
    }

    private static bool EndsWithString(object? value, object? filterValue)
    {
        if (value is null || filterValue is null) return false;
        return value.ToString()?.EndsWith(filterValue.ToString() ?? "",
            StringComparison.OrdinalIgnoreCase) ?? false;
    }

    private static int CompareValues(object? value1, object? value2)
    {
        // Nulls order lowest: null against any value gives -1, and two nulls are equal.
        if (value1 is null && value2 is null) return 0;
        if (value1 is null) return -1;
        if (value2 is null) return 1;

        // CompareTo throws when the types differ, for example an int 5 against the string "3". The
        // filter value is then converted to the cell value's type, giving 3, so 5 compares
        // greater. If that conversion also fails, as with "abc", both values are compared as text
        // ignoring case.
        if (value1 is IComparable comparable1 && value2 is IComparable comparable2)
        {
            try
            {
                return comparable1.CompareTo(comparable2);
            }
            catch
            {
                // Try converting to common type
                try
                {
                    var converted = Convert.ChangeType(comparable2, value1.GetType());
                    return comparable1.CompareTo(converted);
                }
                catch
                {
                    // Fall back to string comparison
                }
            }
        }

        return string.Compare(value1.ToString(), value2.ToString(), StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsInList(object? value, object? filterValue)
    {
        if (value is null || filterValue is null) return false;

        // The filter value is one comma-separated string. Entries are trimmed and compared to the
        // cell text ignoring case, so "red, Blue" matches a cell holding "blue". An empty string
        // matches nothing.
        var filterStr = filterValue.ToString();
        if (string.IsNullOrEmpty(filterStr)) return false;

        var values = filterStr.Split(',').Select(s => s.Trim());
        return values.Any(item => string.Equals(value?.ToString(), item, StringComparison.OrdinalIgnoreCase));
    }

    private async Task LoadServerDataAsync()
    {
        // Returns without touching _displayItems when there is no provider.
        if (ItemsProvider is null) return;

        // The request carries the current page, at most one sort and every active filter.
        // Filtering, sorting and paging are left entirely to the provider, and nothing is applied
        // in memory afterwards.
        var request = new SbDataRequest
        {
            PageIndex = PageIndex,
            PageSize = PageSize,
            Sorts = _currentSort is not null ? [_currentSort] : [],
            Filters = [.. _activeFilters.Values],
            IncludeTotalCount = true,
        };

        // An exception from the provider propagates to the caller and leaves the previously loaded
        // rows in place.
        var response = await ItemsProvider(request);
        _displayItems = [.. response.Items];
        
        // Store for virtualization
        if (VirtualizationEnabled)
        {
            // Virtualized server rows are indexed from 0 within the returned batch.
            _virtualizedItems = [.. _displayItems.Select((item, index) => (item, index))];
        }
        else
        {
            _virtualizedItems = [];
        }
        
        // A null TotalCount falls back to the number of rows in this response.
        TotalCount = response.TotalCount ?? _displayItems.Count;
    }

    private string GetItemKey(TItem item)
    {
        // Keys drive selection, expansion, editing and the data-row-key attribute. Without
        // KeySelector the key is the item's hash code as text, so items with equal hash codes
        // share a key. A null item gets a newly generated key on each call.
        if (KeySelector is not null)
            return KeySelector(item);
        
        // Default: use reference equality hash or string representation
        return item?.GetHashCode().ToString() ?? Guid.NewGuid().ToString();
    }

    // ─────────────────────────────────────────
    // Sorting
    // ─────────────────────────────────────────

    private string GetColumnStyle(SbColumn<TItem> column)
    {
        // Builds the footer cell style from declared widths only. Unlike GetColumnHeaderStyle, it
        // ignores resized widths and adds no sticky positioning.
        var styles = new List<string>();
        if (!string.IsNullOrEmpty(column.Width))
            styles.Add($"width: {column.Width}");
        if (!string.IsNullOrEmpty(column.MinWidth))
            styles.Add($"min-width: {column.MinWidth}");
        if (!string.IsNullOrEmpty(column.MaxWidth))
            styles.Add($"max-width: {column.MaxWidth}");
        styles.Add($"text-align: {column.GetAlignStyle()}");
        // User CSS must come last so inline declarations win over the grid’s fixed defaults.
        if (!string.IsNullOrWhiteSpace(column.Style))
            styles.Add(column.Style.Trim());
        return string.Join("; ", styles);
    }

    private string GetSortIconClass(SbColumn<TItem> column)
    {
        // Only the column matching the current sort field shows a direction; every other column
        // gets the neutral icon.
        if (_currentSort is null || _currentSort.Field != column.Field)
            return "sb-datagrid__sort-icon--none";
        return _currentSort.Direction == SbSortDirection.Ascending
            ? "sb-datagrid__sort-icon--asc"
            : "sb-datagrid__sort-icon--desc";
    }

    private string GetSortIconName(SbColumn<TItem> column)
    {
        if (_currentSort is null || _currentSort.Field != column.Field)
            return "sort-none";
        return _currentSort.Direction == SbSortDirection.Ascending ? "sort-asc" : "sort-desc";
    }

    private async Task OnHeaderClick(SbColumn<TItem> column)
    {
        // A column without a field cannot be sorted, because the sort is matched to columns by
        // field.
        if (!column.Sortable || string.IsNullOrEmpty(column.Field)) return;

        if (_currentSort?.Field == column.Field)
        {
            // Cycle: Asc → Desc → None
            _currentSort = _currentSort.Direction == SbSortDirection.Ascending
                ? new SbSort(column.Field, SbSortDirection.Descending)
                : null;
        }
        else
        {
            // Picking another column starts it ascending and drops the previous sort, since only
            // one sort is kept.
            _currentSort = new SbSort(column.Field, SbSortDirection.Ascending);
        }

        // The parent receives the new sort, or null when it was cleared, before the data reloads.
        await OnSortChanged.InvokeAsync(_currentSort);
        await RefreshDataAsync();
    }

    // ─────────────────────────────────────────
    // Selection
    // ─────────────────────────────────────────

    private async Task OnRowClick(TItem item, string key)
    {
        // OnRowClicked fires in every selection mode. Only SingleRow selection reacts to a plain
        // row click; multi-select goes through the checkbox or the keyboard.
        await OnRowClicked.InvokeAsync(item);

        if (SelectionMode == SbSelectionMode.SingleRow)
        {
            _selectedKeys.Clear();
            _selectedKeys.Add(key);
            // The live internal set is passed rather than a copy.
            await SelectedKeysChanged.InvokeAsync(_selectedKeys);
            await SelectedItemsChanged.InvokeAsync([item]);
        }
    }

    private async Task ToggleSelection(string key, TItem item)
    {
        // SingleRow replaces the selection even when the key was already selected, so a toggle
        // there never deselects. MultipleRows flips the key. Mode None changes nothing but still
        // raises the callbacks.
        if (SelectionMode == SbSelectionMode.SingleRow)
        {
            _selectedKeys.Clear();
            _selectedKeys.Add(key);
        }
        else if (SelectionMode == SbSelectionMode.MultipleRows)
        {
            if (_selectedKeys.Contains(key))
                _selectedKeys.Remove(key);
            else
                _selectedKeys.Add(key);
        }

        await SelectedKeysChanged.InvokeAsync(_selectedKeys);

        // Selected items are resolved against all of Items, so they can include rows from other
        // pages. In server mode SelectedItemsChanged is not raised here.
        if (Items is not null)
        {
            var selected = Items.Where(i => _selectedKeys.Contains(GetItemKey(i))).ToList();
            await SelectedItemsChanged.InvokeAsync(selected);
        }
    }

    /// <summary>
    /// Affects only the current page. Unselecting removes this page's keys and selecting adds them,
    /// while keys from other pages stay as they were.
    /// </summary>
    private async Task ToggleSelectAll()
    {
        if (IsAllSelected)
        {
            foreach (var item in _displayItems)
                _selectedKeys.Remove(GetItemKey(item));
        }
        else
        {
            foreach (var item in _displayItems)
                _selectedKeys.Add(GetItemKey(item));
        }

        await SelectedKeysChanged.InvokeAsync(_selectedKeys);

        if (Items is not null)
        {
            var selected = Items.Where(i => _selectedKeys.Contains(GetItemKey(i))).ToList();
            await SelectedItemsChanged.InvokeAsync(selected);
        }
    }

    // ─────────────────────────────────────────
    // Pagination
    // ─────────────────────────────────────────

    private async Task OnPageIndexChanged(int newIndex)
    {
        // Sets the value locally so the reload uses the new page at once, without waiting for the
        // parent to pass it back.
        PageIndex = newIndex;
        await PageIndexChanged.InvokeAsync(newIndex);
        await RefreshDataAsync();
    }

    private async Task OnPageSizeChanged(int newSize)
    {
        PageSize = newSize;
        await PageSizeChanged.InvokeAsync(newSize);
        // Resets to the first page so the old index cannot point past the data. For example, page
        // 4 skips 40 rows at size 10 but 200 rows at size 50.
        PageIndex = 0;
        await PageIndexChanged.InvokeAsync(0);
        await RefreshDataAsync();
    }

    // ─────────────────────────────────────────
    // Row Expand/Collapse
    // ─────────────────────────────────────────

    private async Task ToggleRowExpand(string key)
    {
        // Flips one key and reports its new state. Any number of rows can be expanded at once.
        bool isExpanded;
        if (_expandedRows.Contains(key))
        {
            _expandedRows.Remove(key);
            isExpanded = false;
        }
        else
        {
            _expandedRows.Add(key);
            isExpanded = true;
        }
        
        await OnRowExpandChanged.InvokeAsync((key, isExpanded));
    }

    // ─────────────────────────────────────────
    // Inline Editing
    // ─────────────────────────────────────────

    private async Task StartEditAsync(TItem item, int rowIndex)
    {
        // A null item cannot be edited.
        if (item is null) return;

        try
        {
            var key = GetItemKey(item);
            var eventArgs = new SbRowEditEventArgs<TItem>(item, key, rowIndex);
            // A handler can veto the edit by setting Cancel on the args. The edit state is set
            // only when nobody does.
            await OnRowEditing.InvokeAsync(eventArgs);

            if (!eventArgs.Cancel)
            {
                _editingRowKey = key;
                _editingColumnField = null;
                // Editors bind to the clone, and RenderRow shows the clone for this row. Changes
                // are visible while typing, but the original stays untouched until a save.
                _editingItem = CloneItem(item);
                _gridEditContext = new EditContext(_editingItem);
                _currentEditContext = new SbRowEditContext<TItem>(item, _editingItem, key, rowIndex, false);
                StateHasChanged();
            }
        }
        catch (Exception)
        {
            // Handle edit event exceptions gracefully
            ClearEditState();
            // An exception from the editing handler or from cloning leaves the grid out of edit
            // mode and re-renders, instead of propagating.
            StateHasChanged();
        }
    }

    private async Task StartCellEditAsync(TItem item, int rowIndex, SbColumn<TItem> column)
    {
        if (item is null || column is null) return;

        try
        {
            var key = GetItemKey(item);
            // A column without a field reports an empty field name to handlers, but null is stored
            // as the edited column.
            var columnField = column.Field ?? "";
            var currentValue = column.GetValue(item);
            // Old and new value both start as the current value, so the handler sees the value as
            // it was before editing.
            var eventArgs = new SbCellEditEventArgs<TItem>(item, key, rowIndex, columnField, currentValue, currentValue);
            await OnCellEditing.InvokeAsync(eventArgs);

            if (!eventArgs.Cancel)
            {
                _editingRowKey = key;
                _editingColumnField = column.Field;
                _editingItem = CloneItem(item);
                _gridEditContext = new EditContext(_editingItem);
                _currentEditContext = new SbRowEditContext<TItem>(item, _editingItem, key, rowIndex, false);
                StateHasChanged();
            }
        }
        catch (Exception)
        {
            // Handle edit event exceptions gracefully
            ClearEditState();
            StateHasChanged();
        }
    }

    private async Task SaveEditAsync()
    {
        if (_editingRowKey is null || _editingItem is null || _currentEditContext is null)
            return;

        // Server mode finds the original by row position in the loaded page; client mode finds it
        // by key in Items. When client mode finds no match, nothing is saved and the row stays in
        // edit mode.
        var originalItem = IsServerMode
            ? _displayItems[_currentEditContext.RowIndex]
            : (Items ?? Enumerable.Empty<TItem>()).FirstOrDefault(i => GetItemKey(i) == _editingRowKey)!;

        if (originalItem is not null)
        {
            var completedArgs = new SbRowEditCompletedEventArgs<TItem>(
                _editingItem, originalItem, _editingRowKey, _currentEditContext.RowIndex, _currentEditContext.IsNewRow);
            // Setting Cancel on the completed args keeps the row in edit mode with the clone
            // intact.
            await OnRowEdited.InvokeAsync(completedArgs);

            if (!completedArgs.Cancel)
            {
                // Update the original item with edited values
                UpdateItemInList(originalItem, _editingItem);
                // Edit state is cleared before the reload, so the refreshed rows render without
                // editors.
                ClearEditState();
                await RefreshDataAsync();
            }
        }
    }

    private async Task CancelEditAsync()
    {
        if (_editingRowKey is null)
            return;

        // The original is looked up only to tell the handler which item was cancelled. Dropping
        // the clone is all the cancel itself needs, because the original was never written.
        var originalItem = IsServerMode
            ? _displayItems[_currentEditContext!.RowIndex]
            : (Items ?? Enumerable.Empty<TItem>()).FirstOrDefault(i => GetItemKey(i) == _editingRowKey)!;

        if (originalItem is not null)
        {
            await OnRowEditCancelled.InvokeAsync(originalItem);
        }

        ClearEditState();
        StateHasChanged();
    }

    /// <summary>
    /// A shallow copy, so editors change the copy until Save and Cancel leaves the row as it was.
    /// </summary>
    private TItem CloneItem(TItem item)
    {
        if (item is null || typeof(TItem).IsValueType)
            return item;
        return (TItem)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(item, null)!;
    }

    /// <summary>
    /// Copies every public writable property from the clone onto the original instance, not just
    /// the edited ones. References held elsewhere therefore see the new values.
    /// </summary>
    private void UpdateItemInList(TItem original, TItem edited)
    {
        // For client-side data, update the original item's properties
        var properties = typeof(TItem).GetProperties().Where(p => p.CanWrite);
        foreach (var prop in properties)
        {
            var newValue = prop.GetValue(edited);
            prop.SetValue(original, newValue);
        }
    }

    private async Task OnCellValueChanged(SbColumn<TItem> column, object? newValue)
    {
        if (_editingItem is null || _currentEditContext is null) return;

        // The old value is read from the clone before the write, so handlers can compare it with
        // the new one.
        var oldValue = column.GetValue(_editingItem);
        column.SetValue(_editingItem, newValue);

        // In Row mode the value stays on the clone until SaveEditAsync. Cell mode commits each
        // change right away.
        if (EditMode == SbEditMode.Cell)
        {
            var columnField = column.Field ?? "";
            var cellEditArgs = new SbCellEditEventArgs<TItem>(
                _editingItem, _editingRowKey ?? "", 
                _currentEditContext.RowIndex, 
                columnField, 
                oldValue, newValue);
            await OnCellEdited.InvokeAsync(cellEditArgs);
            
            if (!cellEditArgs.Cancel)
            {
                // A handler may have replaced NewValue, so the args' value is the one applied.
                column.SetValue(_editingItem, cellEditArgs.NewValue);
                // Auto-save for cell editing mode
                await SaveEditAsync();
            }
        }
    }

    private void ClearEditState()
    {
        // Resets all five pieces of edit state together. Leaving any one set would keep an editor
        // or the cascaded EditContext alive.
        _editingRowKey = null;
        _editingColumnField = null;
        _currentEditContext = null;
        _editingItem = default;
        _gridEditContext = null;
    }

    /// <summary>Gets the current edit context if in editing mode.</summary>
    public SbRowEditContext<TItem>? GetEditContext() => _currentEditContext;

    // Handle double-click for edit mode
    private async Task OnRowDoubleClick(TItem item, int rowIndex)
    {
        try
        {
            if (EditMode == SbEditMode.None)
                return;

            // Double-click starts a whole-row edit in every edit mode, Cell included. No field is
            // recorded, so every editable column shows an editor.
            if (EditMode == SbEditMode.Row || EditMode == SbEditMode.Popup || EditMode == SbEditMode.Cell)
            {
                await StartEditAsync(item, rowIndex);
            }
        }
        catch (Exception)
        {
            // Handle any exceptions during edit initialization
            StateHasChanged();
        }
    }

    // Handle single click on cell for cell edit mode
    private async Task OnCellClick(TItem item, int rowIndex, SbColumn<TItem> column)
    {
        try
        {
            // A click inside the row already being edited is ignored, so clicking into an editor
            // does not restart the edit.
            if (EditMode == SbEditMode.Cell && column.Editable && !IsEditingRow(GetItemKey(item)))
            {
                await StartCellEditAsync(item, rowIndex, column);
            }
        }
        catch (Exception)
        {
            // Handle any exceptions during edit initialization
            StateHasChanged();
        }
    }

    private string? FormatDateForInput(object? value)
    {
        if (value == null) return null;
        // Date inputs need ISO yyyy-MM-dd text, so the time part of a DateTime is dropped.
        if (value is DateTime dt) return dt.ToString("yyyy-MM-dd");
        if (value is DateOnly d) return d.ToString("yyyy-MM-dd");
        return value.ToString();
    }

    private static string FormatNumberForInput(object? value)
    {
        if (value is null)
            return "";
        // Invariant culture keeps a dot as the decimal separator, for example 1.5 rather than 1,5,
        // which is the form a number input accepts.
        return Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
    }

    private async Task OnCellValueChangedFromInput(SbColumn<TItem> column, ChangeEventArgs e)
    {
        // Parse the input value based on the column type
        var inputValue = e.Value?.ToString();
        var targetType = column.GetFieldType();
        // Empty input gives null for any type but string. Types not listed below keep the raw
        // string.
        object? parsedValue = string.IsNullOrEmpty(inputValue) && targetType != typeof(string) ? null : inputValue;

        if (!string.IsNullOrEmpty(inputValue))
        {
            // Nullable types are unwrapped, so int? parses the same way as int.
            var underlyingType = Nullable.GetUnderlyingType(targetType) ?? targetType;
            
            try
            {
                // A checkbox change event carries a bool, which is used as is. Text that fails to
                // parse becomes null rather than keeping the old value; for example, "abc" in an
                // int column gives null. Numbers parse with invariant culture and
                // NumberStyles.Any, so "1,234.5" gives 1234.5 for decimal. Dates parse with the
                // current culture.
                if (underlyingType == typeof(bool))
                    parsedValue = e.Value is bool b ? b : (bool.TryParse(inputValue, out var boolVal) && boolVal);
                else if (underlyingType == typeof(int))
                    parsedValue = int.TryParse(inputValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var intVal) ? intVal : (object?)null;
                else if (underlyingType == typeof(long))
                    parsedValue = long.TryParse(inputValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var longVal) ? longVal : (object?)null;
                else if (underlyingType == typeof(decimal))
                    parsedValue = decimal.TryParse(inputValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var decVal) ? decVal : (object?)null;
                else if (underlyingType == typeof(double))
                    parsedValue = double.TryParse(inputValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var dblVal) ? dblVal : (object?)null;
                else if (underlyingType == typeof(float))
                    parsedValue = float.TryParse(inputValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var fltVal) ? fltVal : (object?)null;
                else if (underlyingType == typeof(DateTime))
                    parsedValue = DateTime.TryParse(inputValue, out var dtVal) ? dtVal : (object?)null;
                else if (underlyingType == typeof(DateOnly))
                    parsedValue = DateOnly.TryParse(inputValue, out var dateOnlyVal) ? dateOnlyVal : (object?)null;
            }
            catch
            {
                // If anything still throws despite TryParse, the raw text is passed on.
                parsedValue = inputValue;
            }
        }

        // The parsed value goes through OnCellValueChanged, which writes it to the clone and, in
        // Cell mode, commits it.
        await OnCellValueChanged(column, parsedValue);
    }

    private object? ParseDateFromInput(object? value, Type targetType)
    {
        if (value == null || string.IsNullOrEmpty(value.ToString()))
            return null;

        var str = value.ToString();
        if (targetType == typeof(DateTime) || targetType == typeof(DateTime?))
        {
            if (DateTime.TryParse(str, out var dt))
                return dt;
        }
        else if (targetType == typeof(DateOnly) || targetType == typeof(DateOnly?))
        {
            if (DateOnly.TryParse(str, out var d))
                return d;
        }
        return value;
    }

    // ─────────────────────────────────────────
    // Accessibility
    // ─────────────────────────────────────────

    private string? GetAriaSortValue(SbColumn<TItem> column)
    {
        // Null omits aria-sort on columns that cannot sort. Sortable columns report none,
        // ascending or descending.
        if (!column.Sortable || string.IsNullOrEmpty(column.Field))
            return null;
            
        if (_currentSort is null || _currentSort.Field != column.Field)
            return "none";
            
        return _currentSort.Direction == SbSortDirection.Descending ? "descending" : "ascending";
    }

    private void OnRowFocus(int rowIndex)
    {
        _focusedRowIndex = rowIndex;
    }

    private async Task HandleKeyDown(KeyboardEventArgs e)
    {
        if (!EnableKeyboardNavigation)
            return;

        var handled = false;

        switch (e.Key)
        {
            case "ArrowUp":
                await NavigateRow(-1);
                handled = true;
                break;
            case "ArrowDown":
                await NavigateRow(1);
                handled = true;
                break;
            case "ArrowLeft":
                // In right-to-left layout the next column is visually on the left, so the arrow
                // directions swap.
                await NavigateColumn(EffectiveRightToLeft ? 1 : -1);
                handled = true;
                break;
            case "ArrowRight":
                await NavigateColumn(EffectiveRightToLeft ? -1 : 1);
                handled = true;
                break;
            case "Home":
                _focusedRowIndex = 0;
                handled = true;
                break;
            case "End":
                // With no rows this sets -1. Enter and Space check bounds before using the index.
                _focusedRowIndex = _displayItems.Count - 1;
                handled = true;
                break;
            case "Enter":
                await HandleEnterKey();
                handled = true;
                break;
            case " ":
                // While a row is edited, a space belongs to the editor being typed in.
                if (!IsEditing)
                    await HandleSpaceKey();
                handled = true;
                break;
            case "Escape":
                // Escape cancels an active edit; otherwise it only re-renders.
                if (IsEditing)
                {
                    await CancelEditAsync();
                }
                handled = true;
                break;
        }

        // Keys not listed above change no state and cause no re-render.
        if (handled)
        {
            StateHasChanged();
        }
    }

    private Task NavigateRow(int delta)
    {
        var newIndex = _focusedRowIndex + delta;
        // The index is clamped to the list. With 5 rows, ArrowDown on index 4 stays at 4. With no
        // rows the result is 0 and nothing is announced.
        _focusedRowIndex = Math.Max(0, Math.Min(newIndex, _displayItems.Count - 1));
        
        if (_focusedRowIndex >= 0 && _focusedRowIndex < _displayItems.Count)
            AnnounceToScreenReader($"Row {_focusedRowIndex + 1} of {_displayItems.Count}");

        return Task.CompletedTask;
    }

    private Task NavigateColumn(int delta)
    {
        var totalCols = GetTotalColumnCount();
        var newIndex = _focusedColIndex + delta;
        // The index is clamped between 1 and the total column count. It only drives the focused
        // class and tabindex, not DOM focus.
        _focusedColIndex = Math.Max(1, Math.Min(newIndex, totalCols));
        
        var visibleCols = _columns.Where(c => c.Visible).ToList();
        // This maps the focused aria index back to the visible data columns by removing the
        // leading expand and selection columns, so for example index 3 with selection on gives
        // data column 1.
        var colIndex = _focusedColIndex - 1 - (DetailTemplate is not null ? 1 : 0) - (SelectionMode != SbSelectionMode.None ? 1 : 0);
        // Focus on the expand, selection or actions column maps outside the data columns, so
        // nothing is announced for it.
        if (colIndex >= 0 && colIndex < visibleCols.Count)
            AnnounceToScreenReader($"Column: {visibleCols[colIndex].Title}");

        return Task.CompletedTask;
    }

    private async Task HandleEnterKey()
    {
        // Enter saves when any row is in edit mode, whichever row has focus. Otherwise it starts
        // editing the focused row, or toggles its selection when editing is off.
        if (_focusedRowIndex >= 0 && _focusedRowIndex < _displayItems.Count)
        {
            var item = _displayItems[_focusedRowIndex];
            
            if (IsEditing)
            {
                await SaveEditAsync();
            }
            else if (EditMode != SbEditMode.None)
            {
                await StartEditAsync(item, _focusedRowIndex);
            }
            else if (SelectionMode != SbSelectionMode.None)
            {
                var key = GetItemKey(item);
                await ToggleSelection(key, item);
            }
        }
    }

    private async Task HandleSpaceKey()
    {
        if (SelectionMode != SbSelectionMode.None && _focusedRowIndex >= 0 && _focusedRowIndex < _displayItems.Count)
        {
            var item = _displayItems[_focusedRowIndex];
            var key = GetItemKey(item);
            await ToggleSelection(key, item);
            
            // Announce selection state
            var isSelected = _selectedKeys.Contains(key);
            // The state is read after ToggleSelection, so the message reflects the new state. In
            // SingleRow mode Space always selects.
            AnnounceToScreenReader(isSelected ? "Row selected" : "Row deselected");
        }
    }

    private void AnnounceToScreenReader(string message)
    {
        _screenReaderAnnouncement = message;
        // For example, two messages 50 ms apart raise the count to 2. The first delayed clear then
        // sees 1 against 2 and leaves the second message for its own clear.
        var announcement = ++_announcementCount;
        StateHasChanged();
        // Clear after announcement, on the renderer's context, unless a newer one has come since.
        _ = Task.Delay(100).ContinueWith(_ => InvokeAsync(() =>
        {
            if (announcement != _announcementCount) return;
            _screenReaderAnnouncement = null;
            StateHasChanged();
        }));
    }

    /// <summary>Focuses the specified row for keyboard navigation.</summary>
    public async Task FocusRowAsync(int rowIndex)
    {
        // The index is clamped the same way as in NavigateRow, so an empty grid gives 0.
        _focusedRowIndex = Math.Max(0, Math.Min(rowIndex, _displayItems.Count - 1));
        StateHasChanged();
        await JSRuntime.InvokeVoidAsync("eval", $"document.querySelector('[data-row-key]')?.closest('.sb-datagrid')?.focus()");
    }

    // ─────────────────────────────────────────
    // Column Filtering
    // ─────────────────────────────────────────

    private SbFilter? GetColumnFilter(string? field)
    {
        if (string.IsNullOrEmpty(field)) return null;
        // Supplies each column's filter menu with its current filter, so the menu opens showing
        // it.
        return _activeFilters.TryGetValue(field, out var filter) ? filter : null;
    }

    private async Task OnColumnFilterChanged(string field, SbFilter? filter)
    {
        if (filter is null)
        {
            // A null filter from the menu clears that column's filter.
            _activeFilters.Remove(field);
        }
        else
        {
            _activeFilters[field] = filter;
        }

        // Any filter change returns to the first page, because the previous page may not exist in
        // the narrower result.
        PageIndex = 0;
        await PageIndexChanged.InvokeAsync(0);
        await OnFiltersChanged.InvokeAsync(ActiveFilters);
        await RefreshDataAsync();

        // The count is the number of rows on the current page, not the number of all matches.
        AnnounceToScreenReader($"Filter applied. Showing {_displayItems.Count} results.");
    }

    /// <summary>Clears all active filters.</summary>
    public async Task ClearAllFiltersAsync()
    {
        // Handlers are notified with an empty list, so server-side handlers can drop their filters
        // as well.
        _activeFilters.Clear();
        PageIndex = 0;
        await PageIndexChanged.InvokeAsync(0);
        await OnFiltersChanged.InvokeAsync(ActiveFilters);
        await RefreshDataAsync();
        StateHasChanged();
        
        AnnounceToScreenReader("All filters cleared.");
    }

    /// <summary>Sets filters externally (e.g., from toolbar).</summary>
    public async Task SetFilterAsync(string field, SbFilterOperator op, object? value, object? value2 = null)
    {
        // Replaces any filter on the same field and leaves PageIndex unchanged.
        var filter = new SbFilter(field, op, value, value2);
        _activeFilters[field] = filter;
        
        await OnFiltersChanged.InvokeAsync(ActiveFilters);
        await RefreshDataAsync();
        StateHasChanged();
    }

    /// <summary>Replaces all filters with a single filter.</summary>
    public async Task SetOnlyFilterAsync(string field, SbFilterOperator op, object? value, object? value2 = null)
    {
        // Clearing first drops filters on every other column, so this one is the only filter left.
        _activeFilters.Clear();
        PageIndex = 0;
        var filter = new SbFilter(field, op, value, value2);
        _activeFilters[field] = filter;
        await PageIndexChanged.InvokeAsync(0);

        await OnFiltersChanged.InvokeAsync(ActiveFilters);
        await RefreshDataAsync();
        StateHasChanged();
    }

    /// <summary>Removes a specific filter.</summary>
    public async Task RemoveFilterAsync(string field)
    {
        // Nothing is raised or reloaded when the field had no filter.
        if (_activeFilters.Remove(field))
        {
            await OnFiltersChanged.InvokeAsync(ActiveFilters);
            await RefreshDataAsync();
            StateHasChanged();
        }
    }

    private static bool MatchesFilter(object? value, SbColumn<TItem> column, SbFilter filter)
    {
        return filter.Operator switch
        {
            SbFilterOperator.IsNull => value is null,
            SbFilterOperator.IsNotNull => value is not null,
            SbFilterOperator.Equals => Equals(value, filter.Value),
            SbFilterOperator.NotEquals => !Equals(value, filter.Value),
            SbFilterOperator.Contains => ContainsString(value, filter.Value),
            SbFilterOperator.StartsWith => StartsWithString(value, filter.Value),
            SbFilterOperator.EndsWith => EndsWithString(value, filter.Value),
            SbFilterOperator.GreaterThan => CompareValues(value, filter.Value) > 0,
            SbFilterOperator.GreaterThanOrEqual => CompareValues(value, filter.Value) >= 0,
            SbFilterOperator.LessThan => CompareValues(value, filter.Value) < 0,
            SbFilterOperator.LessThanOrEqual => CompareValues(value, filter.Value) <= 0,
            _ => true
        };
    }

    private string GetSortIconClass(SbFilter filter)
    {
        return "";
    }

    private string GetSortIconName(SbFilter filter)
    {
        return "";
    }

    // ─────────────────────────────────────────
    // Pagination Info
    // ─────────────────────────────────────────

    private string GetPageInfo()
    {
        // For example, PageIndex 2, PageSize 10 and TotalCount 25 give start 21 and end min(30,
        // 25) = 25, so the text reads 21-25 of 25.
        if (TotalCount == 0)
            return "No items";
        
        var start = PageIndex * PageSize + 1;
        var end = Math.Min((PageIndex + 1) * PageSize, TotalCount);
        return $"{start}-{end} of {TotalCount}";
    }

    // ─────────────────────────────────────────
    // CSS helpers
    // ─────────────────────────────────────────

    private string GetGridCssClasses()
    {
        var classes = new List<string>
        {
            $"sb-datagrid--density-{Density.ToString().ToLowerInvariant()}"
        };
        if (Striped) classes.Add("sb-datagrid--striped");
        if (Hoverable) classes.Add("sb-datagrid--hoverable");
        if (Bordered) classes.Add("sb-datagrid--bordered");
        else classes.Add("sb-datagrid--borderless");
        if (VirtualizationEnabled) classes.Add("sb-datagrid--virtualized");
        // The frozen and resizable classes follow the same conditions that switch the table to
        // fixed layout.
        if (_columns.Any(c => c.Visible && c.Freeze != SbColumnFreeze.None))
            classes.Add("sb-datagrid--frozen");
        if (AllowColumnResize)
            classes.Add("sb-datagrid--resizable");
        return string.Join(" ", classes);
    }

    /// <summary>
    /// Row height follows Density alone. The same value sizes rendered rows and Virtualize's
    /// ItemSize, so the scroll spacers match the real row heights.
    /// </summary>
    private float GetEffectiveRowHeight() => Density switch
    {
        SbDataGridDensity.Compact => 32f,
        SbDataGridDensity.Comfortable => 56f,
        _ => 48f
    };

    private string GetRowStyle()
    {
        var height = GetEffectiveRowHeight();
        return $"height: {height}px";
    }

    // ─────────────────────────────────────────
    // CSV Export
    // ─────────────────────────────────────────

    /// <summary>Exports the current visible data to CSV and triggers a download.</summary>
    public async Task ExportToCsvAsync(string filename = "export.csv")
    {
        // Exports _displayItems. A paged grid therefore writes the current page, and a virtualized
        // grid writes the whole filtered, sorted list.
        var csv = new System.Text.StringBuilder();
        
        // Header row
        var visibleColumns = _columns.Where(c => c.Visible).ToList();
        var headers = visibleColumns.Select(c => EscapeCsvValue(c.Title));
        csv.AppendLine(string.Join(",", headers));
        
        // Data rows
        foreach (var item in _displayItems)
        {
            // Cells use the formatted display value rather than the raw one, so the file shows
            // what the grid shows.
            var values = visibleColumns.Select(c => EscapeCsvValue(c.GetDisplayValue(item)));
            csv.AppendLine(string.Join(",", values));
        }
        
        // Download
        var bytes = System.Text.Encoding.UTF8.GetBytes(csv.ToString());
        // The text goes to script as Base64-encoded UTF-8, and the VelneNix.dataGrid.downloadFile
        // function performs the download.
        var base64 = Convert.ToBase64String(bytes);
        
        await JSRuntime.InvokeVoidAsync("VelneNix.dataGrid.downloadFile", filename, base64, "text/csv");
    }

    /// <summary>Exports all data (not just current page) to CSV.</summary>
    public async Task ExportAllToCsvAsync(string filename = "export.csv")
    {
        IEnumerable<TItem> allItems;
        
        // Server mode requests one page of int.MaxValue rows with the current sort and filters and
        // no total. Client mode writes Items as given, without the active filters or sort.
        if (IsServerMode && ItemsProvider is not null)
        {
            var request = new SbDataRequest
            {
                PageIndex = 0,
                PageSize = int.MaxValue,
                Sorts = _currentSort is not null ? [_currentSort] : [],
                Filters = [.. _activeFilters.Values],
                IncludeTotalCount = false,
            };
            var response = await ItemsProvider(request);
            allItems = response.Items;
        }
        else
        {
            allItems = Items ?? [];
        }
        
        var csv = new System.Text.StringBuilder();
        var visibleColumns = _columns.Where(c => c.Visible).ToList();
        
        // Header row
        var headers = visibleColumns.Select(c => EscapeCsvValue(c.Title));
        csv.AppendLine(string.Join(",", headers));
        
        // Data rows
        foreach (var item in allItems)
        {
            var values = visibleColumns.Select(c => EscapeCsvValue(c.GetDisplayValue(item)));
            csv.AppendLine(string.Join(",", values));
        }
        
        var bytes = System.Text.Encoding.UTF8.GetBytes(csv.ToString());
        var base64 = Convert.ToBase64String(bytes);
        
        await JSRuntime.InvokeVoidAsync("VelneNix.dataGrid.downloadFile", filename, base64, "text/csv");
    }

    private static string EscapeCsvValue(string? value)
    {
        // Null and empty values both become an empty field.
        if (string.IsNullOrEmpty(value))
            return "";
        
        // A comma, a double quote, or a carriage return or line feed forces quoting, and each
        // inner quote is doubled. For example, a"b,c is written as "a""b,c".
        var needsQuotes = value.Contains(',') || value.Contains('"') 
                       || value.Contains('\n') || value.Contains('\r');
        
        if (needsQuotes)
        {
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }
        
        return value;
    }

    // ─────────────────────────────────────────
    // Filter Tags
    // ─────────────────────────────────────────

    private string GetFilterDisplayValue(SbFilter filter)
    {
        // The In operator and any unlisted operator fall back to the enum name.
        var operator_ = filter.Operator switch
        {
            SbFilterOperator.Equals => "=",
            SbFilterOperator.NotEquals => "≠",
            SbFilterOperator.Contains => "contains",
            SbFilterOperator.StartsWith => "starts with",
            SbFilterOperator.EndsWith => "ends with",
            SbFilterOperator.GreaterThan => ">",
            SbFilterOperator.GreaterThanOrEqual => "≥",
            SbFilterOperator.LessThan => "<",
            SbFilterOperator.LessThanOrEqual => "≤",
            SbFilterOperator.Between => "between",
            SbFilterOperator.IsNull => "is empty",
            SbFilterOperator.IsNotNull => "is not empty",
            _ => filter.Operator.ToString()
        };
        
        // For example, Between with 1 and 5 gives "between 1 and 5", and IsNull shows just "is
        // empty".
        var valueStr = filter.Operator == SbFilterOperator.IsNull || 
                       filter.Operator == SbFilterOperator.IsNotNull
                       ? operator_
                       : filter.Operator == SbFilterOperator.Between
                           ? $"{operator_} {filter.Value} and {filter.Value2}"
                           : $"{operator_} {filter.Value}";
        
        return valueStr;
    }

    private async Task OnHeaderKeyDown(KeyboardEventArgs e, SbColumn<TItem> column)
    {
        // Enter and Space on a focused header run the same sort cycle as a click.
        if (e.Key == "Enter" || e.Key == " ")
        {
            await OnHeaderClick(column);
        }
    }

    // ─────────────────────────────────────────
    // Column Frozen/Sticky Helpers
    // ─────────────────────────────────────────

    private string GetFrozenColumnClass(SbColumn<TItem> column)
    {
        // Only Start and End get a frozen class; the class and the sticky style come from the same
        // Freeze value.
        return column.Freeze switch
        {
            SbColumnFreeze.Start => "sb-datagrid__cell--frozen-start",
            SbColumnFreeze.End => "sb-datagrid__cell--frozen-end",
            _ => ""
        };
    }

    private string GetColumnHeaderStyle(SbColumn<TItem> column, int colIndex, bool isHeader = true)
    {
        // Styles are added in order: width and limits, then alignment, then the user's Style, then
        // sticky positioning. A resized width beats the declared Width. A frozen column without
        // MinWidth gets its Width as min-width.
        var styles = new List<string>();
        
        // Width - use custom width if set, otherwise use column width
        if (_columnWidths.TryGetValue(column.Field ?? "", out var customWidth))
            styles.Add($"width: {customWidth}px");
        else if (!string.IsNullOrEmpty(column.Width))
            styles.Add($"width: {column.Width}");

        // Min/Max width from column (or minimum for frozen columns)
        if (!string.IsNullOrEmpty(column.MinWidth))
            styles.Add($"min-width: {column.MinWidth}");
        else if (column.Freeze != SbColumnFreeze.None && !string.IsNullOrEmpty(column.Width))
        {
            // Ensure frozen columns don't shrink below their specified width
            styles.Add($"min-width: {column.Width}");
        }
        
        if (!string.IsNullOrEmpty(column.MaxWidth))
            styles.Add($"max-width: {column.MaxWidth}");

        // Text align
        styles.Add($"text-align: {column.GetAlignStyle()}");

        // User styles (after defaults so overrides win; font, nowrap, etc.)
        if (!string.IsNullOrWhiteSpace(column.Style))
            styles.Add(column.Style.Trim());

        // Frozen column positioning - use cumulative offset calculation with proper z-index
        // z-index: 3 for headers (highest), 2 for body cells with frozen-start
        var zIndex = isHeader ? 3 : 2;
        // The sticky offset is the summed width of the frozen columns before this one on the same
        // side. In right-to-left layout, start columns stick to the right edge and end columns to
        // the left.
        if (column.Freeze == SbColumnFreeze.Start)
        {
            // Calculate left offset based on preceding frozen columns' widths
            var leftOffset = CalculateFrozenOffset(column, isStart: true);
            styles.Add("position: sticky");
            styles.Add($"{(EffectiveRightToLeft ? "right" : "left")}: {leftOffset}px");
            styles.Add($"z-index: {zIndex}");
        }
        else if (column.Freeze == SbColumnFreeze.End)
        {
            // Calculate right offset based on following frozen columns' widths
            var rightOffset = CalculateFrozenOffset(column, isStart: false);
            styles.Add("position: sticky");
            styles.Add($"{(EffectiveRightToLeft ? "left" : "right")}: {rightOffset}px");
            styles.Add($"z-index: {zIndex}");
        }

        return string.Join("; ", styles);
    }

    private string GetColumnCellStyle(SbColumn<TItem> column, int colIndex)
    {
        // Inherit the same style logic but without the thead z-index boost
        return GetColumnHeaderStyle(column, colIndex, false);
    }

    private int CalculateFrozenOffset(SbColumn<TItem> targetColumn, bool isStart)
    {
        var offset = 0;
        // For example, start-frozen columns A ("100px"), B (no width, counted as 150) and C give C
        // an offset of 250 and A an offset of 0. End-frozen columns are summed the same way,
        // counting from the right.
        var visibleColumns = _columns.Where(c => c.Visible).ToList();
        
        if (isStart)
        {
            // For start frozen columns, accumulate widths of all preceding frozen start columns
            foreach (var col in visibleColumns)
            {
                if (col == targetColumn)
                    break;
                if (col.Freeze == SbColumnFreeze.Start)
                {
                    offset += GetColumnWidth(col);
                }
            }
        }
        else
        {
            // For end frozen columns, accumulate widths of all following frozen end columns
            for (int i = visibleColumns.Count - 1; i >= 0; i--)
            {
                var col = visibleColumns[i];
                if (col == targetColumn)
                    break;
                if (col.Freeze == SbColumnFreeze.End)
                {
                    offset += GetColumnWidth(col);
                }
            }
        }
        
        return offset;
    }

    /// <summary>
    /// Only pixel widths are understood. "120px" or "120" give 120, while "10rem" or "25%" fail to
    /// parse and fall back to 150.
    /// </summary>
    private int GetColumnWidth(SbColumn<TItem> column)
    {
        // Check for custom width first
        if (_columnWidths.TryGetValue(column.Field ?? "", out var customWidth))
            return customWidth;
        
        // Check column width attribute
        if (!string.IsNullOrEmpty(column.Width) && int.TryParse(column.Width.Replace("px", ""), out var width))
            return width;
        
        // Default width for frozen columns if not specified
        return 150;
    }

    private static int ParseWidthPx(string? cssWidth, int fallback)
    {
        // Accepts a number with an optional px suffix and surrounding spaces, so " 80px " gives
        // 80. Anything else uses the fallback: 50 for the minimum and 2000 for the maximum.
        if (string.IsNullOrWhiteSpace(cssWidth))
            return fallback;
        if (!int.TryParse(cssWidth.Trim().Replace("px", "").Trim(), out var n))
            return fallback;
        return n;
    }

    private int GetMinWidthPx(SbColumn<TItem> column) =>
        ParseWidthPx(column.MinWidth, fallback: 50);

    private int GetMaxWidthPx(SbColumn<TItem> column) =>
        ParseWidthPx(column.MaxWidth, fallback: 2000);

    // ─────────────────────────────────────────
    // Column Resizing
    // ─────────────────────────────────────────

    private async Task StartColumnResize(MouseEventArgs e, SbColumn<TItem> column)
    {
        // A column without a field cannot be resized, because widths are stored and reported by
        // field.
        if (_dotNetRef is null || string.IsNullOrEmpty(column.Field))
            return;

        _resizingColumn = column.Field;
        try
        {
            // Script receives the pointer's starting X, the current pixel width and the limits as
            // strings. It then follows the drag and calls back through _dotNetRef.
            await JSRuntime.InvokeVoidAsync("VelneNix.dataGrid.startResize",
                _dotNetRef,
                column.Field,
                e.ClientX,
                GetColumnWidth(column),
                GetMinWidthPx(column).ToString(),
                GetMaxWidthPx(column).ToString());
        }
        catch (JSException)
        {
            // A failing script call abandons the resize.
            _resizingColumn = null;
        }
    }

    /// <summary>Called from JavaScript during column resize to preview the new width.</summary>
    [JSInvokable]
    public void OnColumnResizing(string field, int width)
    {
        // Each preview stores the width and re-renders, so headers, cells and frozen offsets
        // follow the drag.
        _columnWidths[field] = width;
        StateHasChanged();
    }

    /// <summary>Called from JavaScript when column resize completes.</summary>
    [JSInvokable]
    public void OnColumnResizeComplete(string field, int width)
    {
        _resizingColumn = null;
        _columnWidths[field] = width;

        // The callback and re-render are dispatched through InvokeAsync and not awaited, so the
        // method returns to script right away.
        _ = InvokeAsync(async () =>
        {
            await OnColumnResized.InvokeAsync((field, width));
            StateHasChanged();
        });
    }

    // ─────────────────────────────────────────
    // Rendering
    // ─────────────────────────────────────────

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The grid cascades itself with IsFixed true, since the instance never changes.
        // ChildContent renders here, separately from the table markup.
        builder.OpenComponent<CascadingValue<SbDataGrid<TItem>>>(0);
        builder.AddComponentParameter(1, "Value", this);
        builder.AddComponentParameter(2, "IsFixed", true);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content => content.AddContent(4, ChildContent)));
        builder.CloseComponent();

        builder.AddMarkupContent(5, "\n\n");

        // The edit context is cascaded with IsFixed false because it is replaced on each edit
        // start and cleared on save or cancel. The whole table renders inside it.
        builder.OpenComponent<CascadingValue<EditContext>>(6);
        builder.AddComponentParameter(7, "Value", _gridEditContext);
        builder.AddComponentParameter(8, "IsFixed", false);
        builder.AddComponentParameter(9, "ChildContent", (RenderFragment)RenderGrid);
        builder.CloseComponent();
    }

    private void RenderGrid(RenderTreeBuilder builder)
    {
        // Sequence numbers keep rising across this method and its helpers in render order; for
        // example, the filter bar's 25 to 56 sit between 24 and 57. The render-tree diff relies on
        // that order, so any new frame needs a number that fits it.
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "sb-datagrid " + Class + " " + GetGridCssClasses());
        builder.AddAttribute(12, "dir", EffectiveRightToLeft ? "rtl" : "ltr");
        builder.AddAttribute(13, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
        // tabindex 0 makes the wrapper focusable, so it receives the keydown events that drive
        // navigation.
        builder.AddAttribute(14, "tabindex", "0");
        builder.AddAttribute(15, "role", "application");
        builder.AddAttribute(16, "aria-label", AriaLabel);
        builder.AddElementReferenceCapture(17, value => _gridRef = value);

        // The loading overlay is rendered alongside the table rather than replacing it.
        if (Loading)
        {
            builder.AddMarkupContent(18, "<div class=\"sb-datagrid__loading\" role=\"status\" aria-live=\"polite\"><div class=\"sb-datagrid__loading-spinner\" aria-hidden=\"true\"></div>\n            <span>Loading...</span></div>");
        }

        // Live region for screen reader announcements
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "sb-datagrid__sr-only");
        builder.AddAttribute(21, "role", "status");
        builder.AddAttribute(22, "aria-live", "polite");
        builder.AddAttribute(23, "aria-atomic", "true");
        builder.AddContent(24, _screenReaderAnnouncement);
        builder.CloseElement();

        // The filter bar appears only while at least one filter is active.
        if (ShowFilterBar && _activeFilters.Any())
        {
            RenderFilterBar(builder);
        }

        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", "sb-datagrid__container");
        builder.AddAttribute(59, "style", GetContainerStyle());

        builder.OpenElement(60, "table");
        builder.AddAttribute(61, "class", "sb-datagrid__table");
        builder.AddAttribute(62, "style", GetTableStyle());
        builder.AddAttribute(63, "role", "grid");
        builder.AddAttribute(64, "aria-rowcount", TotalCount);
        builder.AddAttribute(65, "aria-colcount", GetTotalColumnCount());
        builder.AddAttribute(66, "aria-multiselectable", SelectionMode == SbSelectionMode.MultipleRows ? "true" : "false");
        builder.AddAttribute(67, "aria-busy", Loading.ToString().ToLower());

        RenderHeader(builder);
        builder.AddMarkupContent(133, "\n            ");
        RenderBody(builder);

        // A footer appears as soon as any column defines FooterTemplate; the other columns get
        // empty cells.
        if (_columns.Any(c => c.FooterTemplate is not null))
        {
            RenderFooter(builder);
        }

        builder.CloseElement();
        builder.CloseElement();

        // The pager is hidden for virtualized grids, which scroll through every row, and when
        // there are no rows.
        if (ShowPagination && TotalCount > 0 && !VirtualizationEnabled)
        {
            builder.OpenElement(162, "div");
            builder.AddAttribute(163, "class", "sb-datagrid__pagination");
            builder.OpenComponent<SbPagination>(164);
            builder.AddComponentParameter(165, "PageIndex", PageIndex);
            builder.AddComponentParameter(166, "PageIndexChanged", EventCallback.Factory.Create<int>(this, OnPageIndexChanged));
            builder.AddComponentParameter(167, "PageSize", PageSize);
            builder.AddComponentParameter(168, "PageSizeChanged", EventCallback.Factory.Create<int>(this, OnPageSizeChanged));
            builder.AddComponentParameter(169, "TotalCount", TotalCount);
            builder.AddComponentParameter(170, "ShowPageSizeSelector", ShowPageSizeSelector);
            builder.AddComponentParameter(171, "PageSizeOptions", PageSizeOptions);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderFilterBar(RenderTreeBuilder builder)
    {
        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "sb-datagrid__filter-bar");
        builder.AddAttribute(27, "role", "region");
        builder.AddAttribute(28, "aria-label", "Active filters");
        builder.AddMarkupContent(29, "<span class=\"sb-datagrid__filter-bar-label\">Filters:</span>");

        // Each tag's remove button drops only that field's filter. The title falls back to the
        // field name when no column matches.
        foreach (var filter in _activeFilters.Values)
        {
            var column = _columns.FirstOrDefault(c => c.Field == filter.Field);
            var title = column?.Title ?? filter.Field;

            builder.OpenElement(30, "span");
            builder.AddAttribute(31, "class", "sb-datagrid__filter-tag");

            builder.OpenElement(32, "span");
            builder.AddAttribute(33, "class", "sb-datagrid__filter-tag-text");
            builder.AddContent(34, title);
            builder.AddContent(35, ": ");
            builder.AddContent(36, GetFilterDisplayValue(filter));
            builder.CloseElement();

            builder.AddMarkupContent(37, "\n                    ");

            builder.OpenComponent<SbIconButton>(38);
            builder.AddComponentParameter(39, "Size", SbSize.Sm);
            builder.AddComponentParameter(40, "Variant", SbButtonVariant.Ghost);
            builder.AddComponentParameter(41, "Color", SbColor.Secondary);
            builder.AddComponentParameter(42, "Class", "sb-datagrid__filter-tag-remove");
            builder.AddComponentParameter(43, "AriaLabel", "Remove filter for " + title);
            builder.AddComponentParameter(44, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveFilterAsync(filter.Field)));
            builder.AddAttribute(45, "Icon", (RenderFragment)(icon =>
            {
                icon.OpenComponent<SbIcon>(46);
                icon.AddComponentParameter(47, "Name", "x");
                icon.AddComponentParameter(48, "Size", SbSize.Sm);
                icon.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        builder.OpenComponent<SbButton>(49);
        builder.AddComponentParameter(50, "Size", SbSize.Sm);
        builder.AddComponentParameter(51, "Variant", SbButtonVariant.Outline);
        builder.AddComponentParameter(52, "Color", SbColor.Secondary);
        builder.AddComponentParameter(53, "Class", "sb-datagrid__filter-bar-clear");
        builder.AddComponentParameter(54, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearAllFiltersAsync));
        builder.AddAttribute(55, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(56, "\n                Clear all\n            ")));
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(68, "thead");
        builder.AddAttribute(69, "class", "sb-datagrid__header");
        builder.AddAttribute(70, "role", "rowgroup");

        builder.OpenElement(71, "tr");
        builder.AddAttribute(72, "role", "row");
        builder.AddAttribute(73, "aria-rowindex", "1");

        // colIndex counts from 1 in the same order RenderRow uses, so header and cell
        // aria-colindex values line up.
        var colIndex = 1;

        if (DetailTemplate is not null)
        {
            builder.OpenElement(74, "th");
            builder.AddAttribute(75, "class", "sb-datagrid__cell sb-datagrid__cell--expand");
            builder.AddAttribute(76, "role", "columnheader");
            builder.AddAttribute(77, "aria-colindex", colIndex);
            builder.AddAttribute(78, "scope", "col");
            builder.AddAttribute(79, "style", "width: 52px; min-width: 52px;");
            builder.AddMarkupContent(80, "<span class=\"sb-sr-only\">Expand/Collapse</span>");
            builder.CloseElement();
            colIndex++;
        }

        if (SelectionMode != SbSelectionMode.None)
        {
            builder.OpenElement(81, "th");
            builder.AddAttribute(82, "class", "sb-datagrid__cell sb-datagrid__cell--selection");
            builder.AddAttribute(83, "role", "columnheader");
            builder.AddAttribute(84, "aria-colindex", colIndex);
            builder.AddAttribute(85, "scope", "col");
            // Single-row mode keeps an empty header cell, so every row has the same number of
            // cells.
            if (SelectionMode == SbSelectionMode.MultipleRows)
            {
                builder.OpenComponent<SbCheckbox>(86);
                builder.AddComponentParameter(87, "Value", IsAllSelected);
                builder.AddComponentParameter(88, "ValueChanged", EventCallback.Factory.Create<bool>(this, ToggleSelectAll));
                builder.AddAttribute(89, "aria-label", "Select all rows");
                builder.CloseComponent();
            }
            builder.CloseElement();
            colIndex++;
        }

        foreach (var column in _columns.Where(c => c.Visible))
        {
            builder.OpenElement(90, "th");
            builder.AddAttribute(91, "class", "sb-datagrid__cell sb-datagrid__cell--header " + column.Class
                + " " + (column.Sortable ? "sb-datagrid__cell--sortable" : "")
                + " " + (column.Filterable && ShowColumnFilters ? "sb-datagrid__cell--filterable" : "")
                + " " + GetFrozenColumnClass(column));
            builder.AddAttribute(92, "style", GetColumnHeaderStyle(column, colIndex, true));
            builder.AddAttribute(93, "role", "columnheader");
            builder.AddAttribute(94, "scope", "col");
            builder.AddAttribute(95, "aria-colindex", colIndex);
            builder.AddAttribute(96, "aria-sort", GetAriaSortValue(column));
            // Only sortable headers join the tab order.
            builder.AddAttribute(97, "tabindex", column.Sortable ? 0 : -1);
            builder.AddAttribute(98, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnHeaderClick(column)));
            builder.AddAttribute(99, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => OnHeaderKeyDown(e, column)));

            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "class", "sb-datagrid__header-content");

            if (column.HeaderTemplate is not null)
            {
                builder.AddContent(102, column.HeaderTemplate);
            }
            else
            {
                builder.OpenElement(103, "span");
                builder.AddAttribute(104, "class", "sb-datagrid__header-title");
                builder.AddContent(105, column.Title);
                builder.CloseElement();
            }

            if (column.Sortable && !string.IsNullOrEmpty(column.Field))
            {
                builder.OpenElement(106, "span");
                builder.AddAttribute(107, "class", "sb-datagrid__sort-icon " + GetSortIconClass(column));
                builder.AddAttribute(108, "aria-hidden", "true");
                builder.OpenComponent<SbIcon>(109);
                builder.AddComponentParameter(110, "Name", GetSortIconName(column));
                builder.AddComponentParameter(111, "Size", SbSize.Sm);
                builder.CloseComponent();
                builder.CloseElement();
            }

            // The menu reports a filter, or null to clear, and OnColumnFilterChanged applies it to
            // this column's field.
            if (column.Filterable && ShowColumnFilters && !string.IsNullOrEmpty(column.Field))
            {
                builder.OpenComponent<SbColumnFilterMenu>(112);
                builder.AddComponentParameter(113, "Field", column.Field);
                builder.AddComponentParameter(114, "ColumnTitle", column.Title);
                builder.AddComponentParameter(115, "FieldType", column.GetFieldType());
                builder.AddComponentParameter(116, "CurrentFilter", GetColumnFilter(column.Field));
                builder.AddComponentParameter(117, "FilterTemplate", column.FilterTemplate);
                builder.AddComponentParameter(118, "OnFilterChanged", EventCallback.Factory.Create<SbFilter>(this, filter => OnColumnFilterChanged(column.Field!, filter)));
                builder.CloseComponent();
            }

            builder.CloseElement();

            // The handle sits inside the header cell after the content div. Stopping propagation
            // of mousedown and click keeps a drag from also sorting the column, and preventing the
            // default mousedown action avoids text selection while dragging.
            if (column.Resizable && AllowColumnResize)
            {
                builder.OpenElement(119, "div");
                builder.AddAttribute(120, "class", "sb-datagrid__resize-handle");
                builder.AddAttribute(121, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, e => StartColumnResize(e, column)));
                builder.AddEventStopPropagationAttribute(122, "onmousedown", true);
                builder.AddEventPreventDefaultAttribute(123, "onmousedown", true);
                builder.AddEventStopPropagationAttribute(124, "onclick", true);
                builder.AddAttribute(125, "aria-hidden", "true");
                builder.AddAttribute(126, "title", "Drag to resize column");
                builder.CloseElement();
            }

            builder.CloseElement();
            colIndex++;
        }

        if (EditMode != SbEditMode.None && ShowEditActions)
        {
            builder.OpenElement(127, "th");
            builder.AddAttribute(128, "class", "sb-datagrid__cell sb-datagrid__cell--header sb-datagrid__cell--actions");
            builder.AddAttribute(129, "role", "columnheader");
            builder.AddAttribute(130, "scope", "col");
            builder.AddAttribute(131, "aria-colindex", colIndex);
            builder.AddMarkupContent(132, "<span class=\"sb-datagrid__header-title\">Actions</span>");
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(134, "tbody");
        builder.AddAttribute(135, "class", "sb-datagrid__body");
        builder.AddAttribute(136, "role", "rowgroup");

        // Virtualize is used only when there are rows. An empty virtualized grid falls through to
        // the empty-state row.
        if (VirtualizationEnabled && _virtualizedItems.Any())
        {
            builder.OpenComponent<Virtualize<(TItem Item, int Index)>>(137);
            builder.AddComponentParameter(138, "Items", _virtualizedItems);
            builder.AddComponentParameter(139, "ItemSize", GetEffectiveRowHeight());
            builder.AddComponentParameter(140, "OverscanCount", OverscanCount);
            // Using tr spacers keeps the markup valid inside tbody.
            builder.AddComponentParameter(141, "SpacerElement", "tr");
            builder.AddComponentParameter(142, "ChildContent", (RenderFragment<(TItem Item, int Index)>)(pair => rowBuilder =>
                rowBuilder.AddContent(143, RenderRow(pair.Item, pair.Index))));
            builder.CloseComponent();
        }
        else if (_displayItems.Any())
        {
            // rowIndex counts within _displayItems, so on a paged grid it restarts at 0 on every
            // page.
            var rowIndex = 0;
            foreach (var item in _displayItems)
            {
                builder.AddContent(144, RenderRow(item, rowIndex));
                rowIndex++;
            }
        }
        else
        {
            builder.OpenElement(145, "tr");
            builder.AddAttribute(146, "class", "sb-datagrid__row sb-datagrid__row--empty");
            builder.OpenElement(147, "td");
            builder.AddAttribute(148, "class", "sb-datagrid__cell sb-datagrid__cell--empty");
            // The single cell spans every rendered column, so the message fills the row.
            builder.AddAttribute(149, "colspan", GetTotalColumnCount());
            if (EmptyTemplate is not null)
            {
                builder.AddContent(150, EmptyTemplate);
            }
            else
            {
                builder.AddMarkupContent(151, "<span>No data available</span>");
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(152, "tfoot");
        builder.AddAttribute(153, "class", "sb-datagrid__footer");
        builder.OpenElement(154, "tr");

        if (DetailTemplate is not null)
        {
            builder.AddMarkupContent(155, "<td class=\"sb-datagrid__cell\"></td>");
        }
        if (SelectionMode != SbSelectionMode.None)
        {
            builder.AddMarkupContent(156, "<td class=\"sb-datagrid__cell\"></td>");
        }

        foreach (var column in _columns.Where(c => c.Visible))
        {
            builder.OpenElement(157, "td");
            builder.AddAttribute(158, "class", "sb-datagrid__cell sb-datagrid__cell--footer " + column.Class);
            builder.AddAttribute(159, "style", GetColumnStyle(column));
            builder.AddContent(160, column.FooterTemplate);
            builder.CloseElement();
        }

        if (EditMode != SbEditMode.None && ShowEditActions)
        {
            builder.AddMarkupContent(161, "<td class=\"sb-datagrid__cell sb-datagrid__cell--footer\"></td>");
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private RenderFragment RenderRow(TItem item, int rowIndex) => builder =>
    {
        var key = GetItemKey(item);
        var isSelected = _selectedKeys.Contains(key);
        var isEditingRow = IsEditingRow(key);
        // The row being edited shows the clone, so templates and editors see changed but unsaved
        // values.
        var displayItem = isEditingRow && _editingItem is not null ? _editingItem : item;
        var isFocused = _focusedRowIndex == rowIndex;
        var isExpanded = _expandedRows.Contains(key);
        var colIndex = 1;

        builder.OpenElement(172, "tr");
        builder.AddAttribute(173, "class", "sb-datagrid__row "
            + (isSelected ? "sb-datagrid__row--selected" : "")
            + " " + (isEditingRow ? "sb-datagrid__row--editing" : "")
            + " " + (isFocused ? "sb-datagrid__row--focused" : "")
            + " " + (Striped && rowIndex % 2 == 1 ? "sb-datagrid__row--striped" : ""));
        builder.AddAttribute(174, "style", GetRowStyle());
        builder.AddAttribute(175, "role", "row");
        // The header is aria row 1, so data rows start at 2.
        builder.AddAttribute(176, "aria-rowindex", rowIndex + 2);
        builder.AddAttribute(177, "aria-selected", isSelected.ToString().ToLower());
        // A null value omits aria-expanded when there is no detail template.
        builder.AddAttribute(178, "aria-expanded", DetailTemplate is not null ? isExpanded.ToString().ToLower() : null);
        builder.AddAttribute(179, "tabindex", isFocused ? 0 : -1);
        builder.AddAttribute(180, "data-row-key", key);
        builder.AddAttribute(181, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnRowClick(item, key)));
        builder.AddAttribute(182, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnRowDoubleClick(item, rowIndex)));
        builder.AddAttribute(183, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, () => OnRowFocus(rowIndex)));

        if (DetailTemplate is not null)
        {
            builder.OpenElement(184, "td");
            builder.AddAttribute(185, "class", "sb-datagrid__cell sb-datagrid__cell--expand");
            builder.AddAttribute(186, "role", "gridcell");
            builder.AddAttribute(187, "aria-colindex", colIndex);
            builder.OpenElement(188, "button");
            builder.AddAttribute(189, "type", "button");
            builder.AddAttribute(190, "class", "sb-datagrid__expand-btn " + (isExpanded ? "sb-datagrid__expand-btn--expanded" : ""));
            builder.AddAttribute(191, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleRowExpand(key)));
            // Stops the click from also reaching the row, where it would fire OnRowClicked and
            // single-row selection.
            builder.AddEventStopPropagationAttribute(192, "onclick", true);
            builder.AddAttribute(193, "aria-label", isExpanded ? "Collapse row details" : "Expand row details");
            builder.OpenComponent<SbIcon>(194);
            builder.AddComponentParameter(195, "Name", isExpanded ? "chevron-down" : EffectiveRightToLeft ? "chevron-left" : "chevron-right");
            builder.AddComponentParameter(196, "Size", SbSize.Sm);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            colIndex++;
        }

        if (SelectionMode != SbSelectionMode.None)
        {
            builder.OpenElement(197, "td");
            builder.AddAttribute(198, "class", "sb-datagrid__cell sb-datagrid__cell--selection");
            builder.AddAttribute(199, "role", "gridcell");
            builder.AddAttribute(200, "aria-colindex", colIndex);
            builder.OpenComponent<SbCheckbox>(201);
            builder.AddComponentParameter(202, "Value", isSelected);
            // The checkbox's new value is not used; the handler toggles by key.
            builder.AddComponentParameter(203, "ValueChanged", EventCallback.Factory.Create<bool>(this, () => ToggleSelection(key, item)));
            builder.AddAttribute(204, "aria-label", $"Select row {rowIndex + 1}");
            builder.CloseComponent();
            builder.CloseElement();
            colIndex++;
        }

        foreach (var column in _columns.Where(c => c.Visible))
        {
            // Row mode edits every editable column. Cell mode edits only the recorded field, or
            // every editable column when the edit began as a whole-row edit, for example from a
            // double-click.
            var isEditingCell = isEditingRow && column.Editable
                && (EditMode == SbEditMode.Row
                    || EditMode == SbEditMode.Cell && (_editingColumnField is null || _editingColumnField == column.Field));
            var cellContext = new SbCellContext<TItem>(displayItem!, rowIndex, column);
            var isCellFocused = _focusedRowIndex == rowIndex && _focusedColIndex == colIndex;

            builder.OpenElement(205, "td");
            builder.AddAttribute(206, "class", "sb-datagrid__cell " + column.Class
                + " " + (isEditingCell ? "sb-datagrid__cell--editing" : "")
                + " " + (isCellFocused ? "sb-datagrid__cell--focused" : "")
                + " " + GetFrozenColumnClass(column));
            builder.AddAttribute(207, "style", GetColumnCellStyle(column, colIndex));
            builder.AddAttribute(208, "role", "gridcell");
            builder.AddAttribute(209, "aria-colindex", colIndex);
            builder.AddAttribute(210, "tabindex", isCellFocused ? 0 : -1);
            // In Cell mode an editable cell stops its click from reaching the row, so starting a
            // cell edit does not also fire the row click.
            builder.AddEventStopPropagationAttribute(211, "onclick", EditMode == SbEditMode.Cell && column.Editable);
            builder.AddAttribute(212, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCellClick(item, rowIndex, column)));

            if (isEditingCell && column.Editable)
            {
                if (column.EditTemplate is not null)
                {
                    builder.AddContent(213, column.EditTemplate(cellContext));
                }
                else
                {
                    builder.AddContent(214, RenderCellEditor(column, displayItem!));
                }
            }
            else if (column.CellTemplate is not null)
            {
                builder.AddContent(215, column.CellTemplate(cellContext));
            }
            else
            {
                // Plain display text comes from the original item, not from displayItem.
                builder.AddContent(216, column.GetDisplayValue(item));
            }

            builder.CloseElement();
            colIndex++;
        }

        if (EditMode != SbEditMode.None && ShowEditActions)
        {
            builder.OpenElement(217, "td");
            builder.AddAttribute(218, "class", "sb-datagrid__cell sb-datagrid__cell--actions");
            builder.AddAttribute(219, "role", "gridcell");
            builder.AddAttribute(220, "aria-colindex", colIndex);

            // The row being edited shows save and cancel buttons; every other row shows an edit
            // button that starts a whole-row edit.
            if (isEditingRow)
            {
                builder.OpenComponent<SbIconButton>(221);
                builder.AddComponentParameter(222, "Color", SbColor.Success);
                builder.AddComponentParameter(223, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveEditAsync));
                builder.AddComponentParameter(224, "Title", L["Save"].Value);
                builder.AddComponentParameter(225, "AriaLabel", L["SaveChanges"].Value);
                builder.AddComponentParameter(226, "Class", "sb-datagrid__action-btn");
                builder.AddAttribute(227, "Icon", (RenderFragment)(icon =>
                {
                    icon.OpenComponent<SbIcon>(228);
                    icon.AddComponentParameter(229, "Name", "check");
                    icon.CloseComponent();
                }));
                builder.CloseComponent();

                builder.AddMarkupContent(230, "\n                        ");

                builder.OpenComponent<SbIconButton>(231);
                builder.AddComponentParameter(232, "Color", SbColor.Danger);
                builder.AddComponentParameter(233, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelEditAsync));
                builder.AddComponentParameter(234, "Title", L["Cancel"].Value);
                builder.AddComponentParameter(235, "AriaLabel", L["CancelEditing"].Value);
                builder.AddComponentParameter(236, "Class", "sb-datagrid__action-btn");
                builder.AddAttribute(237, "Icon", (RenderFragment)(icon =>
                {
                    icon.OpenComponent<SbIcon>(238);
                    icon.AddComponentParameter(239, "Name", "x");
                    icon.CloseComponent();
                }));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<SbIconButton>(240);
                builder.AddComponentParameter(241, "Color", SbColor.Primary);
                builder.AddComponentParameter(242, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StartEditAsync(item, rowIndex)));
                builder.AddComponentParameter(243, "Title", L["EditRow"].Value);
                builder.AddComponentParameter(244, "AriaLabel", L["EditRow"].Value);
                builder.AddComponentParameter(245, "Class", "sb-datagrid__action-btn");
                builder.AddAttribute(246, "Icon", (RenderFragment)(icon =>
                {
                    icon.OpenComponent<SbIcon>(247);
                    icon.AddComponentParameter(248, "Name", "edit");
                    icon.CloseComponent();
                }));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        builder.CloseElement();

        // The detail row follows its data row directly and spans all columns.
        if (DetailTemplate is not null && isExpanded)
        {
            builder.OpenElement(249, "tr");
            builder.AddAttribute(250, "class", "sb-datagrid__row sb-datagrid__row--detail");
            builder.AddAttribute(251, "role", "row");
            builder.OpenElement(252, "td");
            builder.AddAttribute(253, "class", "sb-datagrid__cell sb-datagrid__cell--detail");
            builder.AddAttribute(254, "colspan", GetTotalColumnCount());
            builder.AddAttribute(255, "role", "gridcell");
            builder.OpenElement(256, "div");
            builder.AddAttribute(257, "class", "sb-datagrid__detail-content");
            builder.AddContent(258, DetailTemplate(item));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    };

    private RenderFragment RenderCellEditor(SbColumn<TItem> column, TItem item) => builder =>
    {
        // The editor is chosen from the declared field type. Anything that is not bool, numeric or
        // date gets a text box. Every editor reports through change events, which fire when the
        // input commits rather than on each keystroke.
        var fieldType = column.GetFieldType();
        var value = column.GetValue(item);
        var onChange = EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnCellValueChangedFromInput(column, e));

        if (fieldType == typeof(bool) || fieldType == typeof(bool?))
        {
            builder.OpenElement(259, "input");
            builder.AddAttribute(260, "type", "checkbox");
            builder.AddAttribute(261, "class", "sb-datagrid__editor sb-datagrid__editor--checkbox");
            // A null bool? shows as unchecked.
            builder.AddAttribute(262, "checked", ((bool?)value).GetValueOrDefault());
            builder.AddAttribute(263, "onchange", onChange);
            builder.CloseElement();
            return;
        }

        if (fieldType == typeof(int) || fieldType == typeof(int?)
            || fieldType == typeof(long) || fieldType == typeof(long?)
            || fieldType == typeof(decimal) || fieldType == typeof(decimal?)
            || fieldType == typeof(double) || fieldType == typeof(double?)
            || fieldType == typeof(float) || fieldType == typeof(float?))
        {
            builder.OpenElement(264, "input");
            builder.AddAttribute(265, "type", "number");
            builder.AddAttribute(266, "class", "sb-datagrid__editor sb-datagrid__editor--number");
            builder.AddAttribute(267, "value", FormatNumberForInput(value));
            builder.AddAttribute(268, "onchange", onChange);
            builder.CloseElement();
            return;
        }

        if (fieldType == typeof(DateTime) || fieldType == typeof(DateTime?)
            || fieldType == typeof(DateOnly) || fieldType == typeof(DateOnly?))
        {
            builder.OpenElement(269, "input");
            builder.AddAttribute(270, "type", "date");
            builder.AddAttribute(271, "class", "sb-datagrid__editor sb-datagrid__editor--date");
            builder.AddAttribute(272, "value", FormatDateForInput(value));
            builder.AddAttribute(273, "onchange", onChange);
            builder.CloseElement();
            return;
        }

        builder.OpenElement(274, "input");
        builder.AddAttribute(275, "type", "text");
        builder.AddAttribute(276, "class", "sb-datagrid__editor sb-datagrid__editor--text");
        builder.AddAttribute(277, "value", value?.ToString());
        builder.AddAttribute(278, "onchange", onChange);
        builder.CloseElement();
    };
}
