/*
 * Renders a pager for a total item count, made of a page-size selector, a "start–end of total"
 * text, first/previous/next/last buttons and a numbered page strip that collapses with ellipses.
 * The component keeps no page state of its own. Clicks and size changes only raise
 * PageIndexChanged and PageSizeChanged, so the parent must pass the new PageIndex and PageSize
 * back in before the view moves. After the first render it registers a script-side viewport
 * watcher, using a per-instance id and a 640 threshold. The watcher's compact/not-compact answer,
 * first returned directly and later sent through OnViewportCompactChanged, chooses how many page
 * buttons GetVisiblePageNumbers may use. DisposeAsync unregisters the watcher with the same id and
 * releases the .NET reference.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using ValdeRa.VelneNix.Components.Actions;
using ValdeRa.VelneNix.Components.Common;
using ValdeRa.VelneNix.Components.Forms;
using ValdeRa.VelneNix.Localization;

namespace ValdeRa.VelneNix.Components.Data
{
    /// <summary>
    /// Pagination component.
    /// </summary>
    public class SbPagination : ComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Holds the reference handed to the script so it can call OnViewportCompactChanged. It is
        /// null until the first render has run, which is why DisposeAsync disposes it with a null
        /// check.
        /// </summary>
        private DotNetObjectReference<SbPagination>? _dotNetRef;

        /// <summary>
        /// Builds the component's pagination user interface.
        /// </summary>
        /// <param name="builder">The render tree builder.</param>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals per call site, so the render diff can match
            // frames between renders. The loop below reuses the same numbers on each iteration,
            // and branches that are skipped simply leave their numbers out.
            builder.OpenElement(0, "nav");
            builder.AddAttribute(1, "class", "sb-pagination " + Class);
            builder.AddAttribute(2, "aria-label", "Pagination");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "sb-pagination__container");
            if (ShowPageSizeSelector)
            {
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "sb-pagination__page-size");
                builder.OpenElement(7, "span");
                builder.AddAttribute(8, "class", "sb-pagination__label");
                // An explicit PageSizeLabel wins, and the localized resource is only the fallback.
                // The same pattern is used for every label and text below.
                builder.AddContent(9, PageSizeLabel ?? L["ItemsPerPage"]);
                builder.CloseElement();
                builder.AddMarkupContent(10, "\n                ");
                // The options are plain ints used both as the shown text and as the bound value,
                // so PageSizeOptions needs no mapping.
                builder.OpenComponent<SbSelect<int, int>>(11);
                builder.AddComponentParameter(12, "Items", PageSizeOptions);
                builder.AddComponentParameter(13, "Value", PageSize);
                // The selection goes through OnPageSizeChangedInternal rather than straight to
                // PageSizeChanged, so that a size change also resets the page.
                builder.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<int>(this, OnPageSizeChangedInternal));
                builder.AddComponentParameter(15, "TextField", new Func<int, string>(item => item.ToString()));
                builder.AddComponentParameter(16, "ValueField", new Func<int, int>(item => item));
                builder.AddComponentParameter(17, "Class", "sb-pagination__select");
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "sb-pagination__info");
            builder.AddContent(20, GetPageInfo());
            builder.CloseElement();
            builder.AddMarkupContent(21, "\n        \n        ");
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "sb-pagination__controls");
            builder.OpenComponent<SbIconButton>(24);
            builder.AddComponentParameter(25, "Color", SbColor.Default);
            builder.AddComponentParameter(26, "Variant", SbButtonVariant.Ghost);
            builder.AddComponentParameter(27, "Size", SbSize.Sm);
            // IsFirstPage disables both the first and the previous buttons. It is also true for a
            // negative PageIndex.
            builder.AddComponentParameter(28, "Disabled", IsFirstPage);
            builder.AddComponentParameter(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToFirstPage));
            builder.AddComponentParameter(30, "AriaLabel", FirstPageLabel ?? L["FirstPage"]);
            builder.AddComponentParameter(31, "Title", FirstPageLabel ?? L["FirstPage"]);
            builder.AddComponentParameter(32, "Class", "sb-pagination__button");
            builder.AddAttribute(33, "Icon", (RenderFragment)(childBuilder =>
            {
                childBuilder.OpenComponent<SbIcon>(34);
                childBuilder.AddComponentParameter(35, "Name", "chevrons-left");
                childBuilder.AddComponentParameter(36, "Mirror", true);
                childBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(37, "\n            \n            ");
            builder.OpenComponent<SbIconButton>(38);
            builder.AddComponentParameter(39, "Color", SbColor.Default);
            builder.AddComponentParameter(40, "Variant", SbButtonVariant.Ghost);
            builder.AddComponentParameter(41, "Size", SbSize.Sm);
            builder.AddComponentParameter(42, "Disabled", IsFirstPage);
            builder.AddComponentParameter(43, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToPreviousPage));
            builder.AddComponentParameter(44, "AriaLabel", PreviousPageLabel ?? L["PreviousPage"]);
            builder.AddComponentParameter(45, "Title", PreviousPageLabel ?? L["PreviousPage"]);
            builder.AddComponentParameter(46, "Class", "sb-pagination__button");
            builder.AddAttribute(47, "Icon", (RenderFragment)(childBuilder =>
            {
                childBuilder.OpenComponent<SbIcon>(48);
                childBuilder.AddComponentParameter(49, "Name", "chevron-left");
                childBuilder.AddComponentParameter(50, "Mirror", true);
                childBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            if (ShowPageNumbers)
            {
                builder.OpenElement(51, "div");
                builder.AddAttribute(52, "class", "sb-pagination__pages");
                // The sequence mixes zero-based page indexes with -1 entries, and each -1 becomes
                // an ellipsis span instead of a button.
                foreach (var pageNumber in GetVisiblePageNumbers())
                {
                    if (pageNumber == -1)
                    {
                        // Ellipsis
                        builder.OpenElement(53, "span");
                        builder.AddAttribute(54, "class", "sb-pagination__ellipsis");
                        builder.OpenComponent<SbIcon>(55);
                        builder.AddComponentParameter(56, "Name", "more-horizontal");
                        builder.AddComponentParameter(57, "Size", SbSize.Sm);
                        builder.CloseComponent();
                        builder.CloseElement();
                        continue;
                    }

                    builder.OpenComponent<SbButton>(58);
                    // The current page is found by comparing zero-based indexes. Only that button
                    // gets the filled primary style, and every other page stays ghost.
                    builder.AddComponentParameter(59, "Color", pageNumber == PageIndex ? SbColor.Primary : SbColor.Default);
                    builder.AddComponentParameter(60, "Variant", pageNumber == PageIndex ? SbButtonVariant.Filled : SbButtonVariant.Ghost);
                    builder.AddComponentParameter(61, "Size", SbSize.Sm);
                    // The lambda captures the foreach variable, which is a fresh variable per
                    // iteration, so each button navigates to its own page.
                    builder.AddComponentParameter(62, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(pageNumber)));
                    // Both the aria-label and the button text show the page one-based. For
                    // example, index 0 is announced and rendered as page 1.
                    builder.AddAttribute(63, "aria-label", string.Format(PageAriaLabelFormat ?? L["PageAriaLabelFormat"], pageNumber + 1));
                    builder.AddComponentParameter(64, "Class", "sb-pagination__page");
                    builder.AddAttribute(65, "ChildContent", (RenderFragment)(childBuilder =>
                    {
                        childBuilder.AddContent(66, pageNumber + 1);
                    }));
                    builder.CloseComponent();
                }

                builder.CloseElement();
            }

            builder.OpenComponent<SbIconButton>(67);
            builder.AddComponentParameter(68, "Color", SbColor.Default);
            builder.AddComponentParameter(69, "Variant", SbButtonVariant.Ghost);
            builder.AddComponentParameter(70, "Size", SbSize.Sm);
            // IsLastPage is also true when TotalPages is 0, because PageIndex >= -1. With no
            // items, next and last are disabled just like first and previous are on page 0.
            builder.AddComponentParameter(71, "Disabled", IsLastPage);
            builder.AddComponentParameter(72, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToNextPage));
            builder.AddComponentParameter(73, "AriaLabel", NextPageLabel ?? L["NextPage"]);
            builder.AddComponentParameter(74, "Title", NextPageLabel ?? L["NextPage"]);
            builder.AddComponentParameter(75, "Class", "sb-pagination__button");
            builder.AddAttribute(76, "Icon", (RenderFragment)(childBuilder =>
            {
                childBuilder.OpenComponent<SbIcon>(77);
                childBuilder.AddComponentParameter(78, "Name", "chevron-right");
                childBuilder.AddComponentParameter(79, "Mirror", true);
                childBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(80, "\n            \n            ");
            builder.OpenComponent<SbIconButton>(81);
            builder.AddComponentParameter(82, "Color", SbColor.Default);
            builder.AddComponentParameter(83, "Variant", SbButtonVariant.Ghost);
            builder.AddComponentParameter(84, "Size", SbSize.Sm);
            builder.AddComponentParameter(85, "Disabled", IsLastPage);
            builder.AddComponentParameter(86, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToLastPage));
            builder.AddComponentParameter(87, "AriaLabel", LastPageLabel ?? L["LastPage"]);
            builder.AddComponentParameter(88, "Title", LastPageLabel ?? L["LastPage"]);
            builder.AddComponentParameter(89, "Class", "sb-pagination__button");
            builder.AddAttribute(90, "Icon", (RenderFragment)(childBuilder =>
            {
                childBuilder.OpenComponent<SbIcon>(91);
                childBuilder.AddComponentParameter(92, "Name", "chevrons-right");
                childBuilder.AddComponentParameter(93, "Mirror", true);
                childBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Current page index (zero-based).
        /// </summary>
        [Parameter]
        public int PageIndex { get; set; }

        /// <summary>
        /// Callback raised when the page index changes.
        /// </summary>
        [Parameter] public EventCallback<int> PageIndexChanged { get; set; }
        /// <summary>
        /// Callback raised when the page size changes.
        /// </summary>
        [Parameter] public EventCallback<int> PageSizeChanged { get; set; }

        /// <summary>
        /// Total number of items to page through.
        /// </summary>
        [Parameter] public long TotalCount { get; set; }

        /// <summary>
        /// Label of the page size selector.
        /// </summary>
        [Parameter] public string? PageSizeLabel { get; set; }
        /// <summary>
        /// Custom CSS classes.
        /// </summary>
        [Parameter] public string? Class { get; set; }
        /// <summary>
        /// Accessibility label for the "First page" button.
        /// </summary>
        [Parameter] public string? FirstPageLabel { get; set; }
        /// <summary>
        /// Accessibility label for the "Previous page" button.
        /// </summary>
        [Parameter] public string? PreviousPageLabel { get; set; }
        /// <summary>
        /// Accessibility label for the "Next page" button.
        /// </summary>
        [Parameter] public string? NextPageLabel { get; set; }
        /// <summary>
        /// Accessibility label for the "Last page" button.
        /// </summary>
        [Parameter] public string? LastPageLabel { get; set; }
        /// <summary>
        /// Accessibility label format of the page numbers ({0} is the page number).
        /// </summary>
        [Parameter] public string? PageAriaLabelFormat { get; set; }
        /// <summary>
        /// Custom "No items" text for the page info.
        /// </summary>
        [Parameter] public string? NoItemsText { get; set; }
        /// <summary>
        /// Format of the page info ({0} = start, {1} = end, {2} = total).
        /// </summary>
        [Parameter] public string? PageInfoFormat { get; set; }
        /// <summary>
        /// Number of items shown per page, as chosen in the size selector.
        /// </summary>
        [Parameter] public int PageSize { get; set; } = 10;
        /// <summary>
        /// Show the page size selector.
        /// </summary>
        [Parameter] public bool ShowPageSizeSelector { get; set; } = true;
        /// <summary>
        /// Options offered by the size selector.
        /// </summary>
        [Parameter] public int[] PageSizeOptions { get; set; } = new[] { 5, 10, 25, 50, 100 };
        /// <summary>
        /// Show the page numbers.
        /// </summary>
        [Parameter] public bool ShowPageNumbers { get; set; } = true;
        /// <summary>
        /// Maximum number of page number buttons shown before an ellipsis (...) is used.
        /// </summary>
        [Parameter] public int MaxVisiblePages { get; set; } = 5;
        /// <summary>
        /// Smaller number of page buttons used on a mobile or narrow viewport (≤640px).
        /// </summary>
        [Parameter] public int MaxVisiblePagesMobile { get; set; } = 3;

        /// <summary>
        /// Page-button budget actually used by GetVisiblePageNumbers. It starts at 5 whatever
        /// MaxVisiblePages is set to, and becomes MaxVisiblePages or MaxVisiblePagesMobile only
        /// once the first-render interop finishes or fails.
        /// </summary>
        private int _effectiveMaxVisiblePages = 5;
        /// <summary>
        /// A new id per instance ties the watchCompact registration to the matching unwatchCompact
        /// in DisposeAsync, so instances on one page don't unregister each other.
        /// </summary>
        private string _viewportWatchId = Guid.NewGuid().ToString();

        [Inject]
        private IStringLocalizer<VelneNixResource> L { get; set; } = default!;

        [Inject]
        private IJSRuntime JSRuntime { get; set; } = default!;

        /// <summary>
        /// Rounds up so a partial last page counts. For example, TotalCount 23 and PageSize 10 give
        /// 2.3, which becomes 3 pages. A PageSize of zero or less yields 0 pages instead of
        /// dividing by zero.
        /// </summary>
        private int TotalPages => PageSize > 0 ? (int)Math.Ceiling((double)TotalCount / PageSize) : 0;
        private bool IsFirstPage => PageIndex <= 0;
        /// <summary>
        /// Compares against the last zero-based index, so with 3 pages, index 2 counts as last.
        /// </summary>
        private bool IsLastPage => PageIndex >= TotalPages - 1;

        /// <inheritdoc />
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // JS interop runs only after a render and only on the first one, so the watcher is
            // registered once per instance.
            if (firstRender)
            {
                try
                {
                    // The reference must exist before the call, because the script keeps it to
                    // report later viewport changes.
                    _dotNetRef = DotNetObjectReference.Create(this);
                    // Register the viewport watcher and read its first value
                    bool isCompact = await JSRuntime.InvokeAsync<bool>("VelneNix.viewport.watchCompact", _viewportWatchId, _dotNetRef, 640);
                    // The first compactness value comes back directly from the registration call,
                    // so the budget is right without waiting for a change event.
                    _effectiveMaxVisiblePages = isCompact ? MaxVisiblePagesMobile : MaxVisiblePages;
                    // The first render already used the old budget, so a re-render is requested.
                    // InvokeAsync routes it through the component's dispatcher.
                    await InvokeAsync(StateHasChanged);
                }
                catch
                {
                    // Any interop failure, such as a missing script or a runtime without JS,
                    // leaves the component on the desktop budget from MaxVisiblePages.
                    _effectiveMaxVisiblePages = MaxVisiblePages;
                }
            }
        }

        /// <summary>
        /// Called from the script whenever compactness flips, so it has to stay public and keep
        /// this name. It may arrive off the renderer's context, which is why StateHasChanged is
        /// wrapped in InvokeAsync.
        /// </summary>
        [JSInvokable]
        public async Task OnViewportCompactChanged(bool isCompact)
        {
            _effectiveMaxVisiblePages = isCompact ? MaxVisiblePagesMobile : MaxVisiblePages;
            await InvokeAsync(StateHasChanged);
        }

        /// <inheritdoc />
        public async ValueTask DisposeAsync()
        {
            try
            {
                // Failures while unregistering are ignored, so disposal always goes on to release
                // the .NET reference.
                await JSRuntime.InvokeVoidAsync("VelneNix.viewport.unwatchCompact", _viewportWatchId);
            }
            catch
            {
            }
            _dotNetRef?.Dispose();
        }

        private string GetPageInfo()
        {
            // Exactly zero items shows the no-items text instead of a range like "1–0 of 0".
            if (TotalCount == 0)
            {
                return NoItemsText ?? L["NoItems"];
            }

            // The shown range is one-based and the end is clamped to the total. For example,
            // PageIndex 2, PageSize 10 and TotalCount 23 give start 21 and end min(30, 23) = 23,
            // which are passed to the format as {0}, {1} and {2}.
            var startIndex = PageIndex * PageSize + 1;
            var endIndex = Math.Min((PageIndex + 1) * PageSize, TotalCount);
            return string.Format(PageInfoFormat ?? L["PageInfoFormat"], startIndex, endIndex, TotalCount);
        }

        /// <summary>
        /// Returns the visible page numbers around the current page index:
        /// -1 for an ellipsis (...), zero-based indexes for real page numbers.
        /// </summary>
        private IEnumerable<int> GetVisiblePageNumbers()
        {
            // When every page fits in the budget, every index is yielded with no ellipsis. With
            // TotalPages 0 nothing is yielded, so the page strip is empty.
            if (TotalPages <= _effectiveMaxVisiblePages)
            {
                // All pages can be shown
                for (int i = 0; i < TotalPages; i++)
                {
                    yield return i;
                }
                yield break;
            }

            // With ellipses: show a window around the current page
            
            if (_effectiveMaxVisiblePages <= 3)
            {
                // No ellipsis, buttons only
                yield return 0;
                // A budget of 3 or less shows only the first page, the current page if it is
                // interior, and the last page, with no ellipsis markers. For example, 10 pages at
                // index 4 yield 0, 4, 9.
                if (PageIndex > 0 && PageIndex < TotalPages - 1)
                    yield return PageIndex;
                if (TotalPages > 1)
                    yield return TotalPages - 1;
                yield break;
            }

            // First page
            yield return 0;

            // Three slots are kept for the first page, the last page and the current page, and the
            // rest is split evenly around the current page. A budget of 5 gives 1 neighbour on
            // each side, and a budget of 7 gives 2.
            var halfVisible = (_effectiveMaxVisiblePages - 3) / 2;
            // The window is clamped to the interior indexes 1 to TotalPages-2, because the first
            // and last pages are emitted separately.
            var rangeStart = Math.Max(1, PageIndex - halfVisible);
            var rangeEnd = Math.Min(TotalPages - 2, PageIndex + halfVisible);

            // Adjust the window at the start or end of the pages
            if (PageIndex <= halfVisible + 1)
            {
                // Near the start the window is stretched rightward to fill the budget. With budget
                // 5, 10 pages and index 1, rangeEnd becomes 3, giving 0, 1, 2, 3, …, 9.
                rangeEnd = Math.Min(TotalPages - 2, _effectiveMaxVisiblePages - 2);
            }
            else if (PageIndex >= TotalPages - halfVisible - 2)
            {
                // Near the end the window is stretched leftward instead. With budget 5, 10 pages
                // and index 8, rangeStart becomes 6, giving 0, …, 6, 7, 8, 9.
                rangeStart = Math.Max(1, TotalPages - _effectiveMaxVisiblePages + 1);
            }

            // ... between the first page and the window start?
            if (rangeStart > 1)
            {
                // A gap between page 0 and the window start becomes a single ellipsis. With budget
                // 5, 10 pages and index 5, the output is 0, …, 4, 5, 6, …, 9.
                yield return -1; // Ellipsis
            }

            // Window pages
            for (int i = rangeStart; i <= rangeEnd; i++)
            {
                yield return i;
            }

            // ... between the window end and the last page?
            if (rangeEnd < TotalPages - 2)
            {
                // An ellipsis is emitted only if the window stops short of the page just before
                // the last one.
                yield return -1; // Ellipsis
            }

            // Last page
            if (TotalPages > 1)
            {
                // The last page always closes the strip after the window and any trailing
                // ellipsis.
                yield return TotalPages - 1;
            }
        }

        private async Task GoToPage(int pageIndex)
        {
            // Out-of-range targets and the current page are ignored, so previous on page 0, next
            // on the last page and every move on an empty list raise nothing. PageIndex itself is
            // never set here, and the parent must feed it back.
            if (pageIndex >= 0 && pageIndex < TotalPages && pageIndex != PageIndex)
            {
                await PageIndexChanged.InvokeAsync(pageIndex);
            }
        }

        /// <summary>
        /// The four navigation helpers only compute a target index and rely on GoToPage's range
        /// check. For example, GoToPreviousPage on index 0 asks for -1, which is rejected.
        /// </summary>
        private Task GoToFirstPage() => GoToPage(0);
        private Task GoToPreviousPage() => GoToPage(PageIndex - 1);
        private Task GoToNextPage() => GoToPage(PageIndex + 1);
        private Task GoToLastPage() => GoToPage(TotalPages - 1);

        /// <summary>
        /// A reselected identical size raises nothing. Otherwise the new size is raised first and
        /// then page 0. PageIndexChanged is called directly rather than through GoToPage, so it
        /// fires even when already on page 0 and is not checked against TotalPages computed from
        /// the old PageSize.
        /// </summary>
        private async Task OnPageSizeChangedInternal(int newSize)
        {
            if (newSize != PageSize)
            {
                await PageSizeChanged.InvokeAsync(newSize);
                // Back to the first page when the size changes
                await PageIndexChanged.InvokeAsync(0);
            }
        }
    }
}
