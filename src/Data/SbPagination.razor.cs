using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using ValdeRa.VelneNix.Components.Actions;
using ValdeRa.VelneNix.Localization;

namespace ValdeRa.VelneNix.Components.Data
{
    /// <summary>
    /// Sayfalama bileşeni.
    /// </summary>
    public class SbPagination : ComponentBase, IAsyncDisposable
    {
        private DotNetObjectReference<SbPagination>? _dotNetRef;

        /// <summary>
        /// Bileşenin sayfalama kullanıcı arayüzünü oluşturur.
        /// </summary>
        /// <param name="__builder">Razor derleyicisi tarafından sağlanan iç RenderTree oluşturucusu.</param>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "nav");
            __builder.AddAttribute(1, "class", "sb-pagination " + Class);
            __builder.AddAttribute(2, "aria-label", "Pagination");
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "sb-pagination__container");
            if (ShowPageSizeSelector)
            {
                __builder.OpenElement(5, "div");
                __builder.AddAttribute(6, "class", "sb-pagination__page-size");
                __builder.OpenElement(7, "span");
                __builder.AddAttribute(8, "class", "sb-pagination__label");
                // The parameter overrides the localized label; the button labels and texts below
                // follow the same pattern.
                __builder.AddContent(9, PageSizeLabel ?? (string)L["ItemsPerPage"]);
                __builder.CloseElement();
                __builder.AddMarkupContent(10, "\n                ");
                __builder.OpenComponent<global::ValdeRa.VelneNix.Components.Forms.SbSelect<int, int>>(11);
                __builder.AddComponentParameter(12, "Items", (object)(global::System.Collections.Generic.IEnumerable<int>)PageSizeOptions);
                __builder.AddComponentParameter(13, "Value", (object)(int)PageSize);
                __builder.AddComponentParameter(14, "ValueChanged", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int>(this, (global::System.Func<int, global::System.Threading.Tasks.Task>)OnPageSizeChangedInternal));
                __builder.AddComponentParameter(15, "TextField", (object)new global::System.Func<int, string>(item => item.ToString()));
                __builder.AddComponentParameter(16, "ValueField", (object)new global::System.Func<int, int>(item => item));
                __builder.AddComponentParameter(17, "Class", (object)"sb-pagination__select");
                __builder.CloseComponent();
                __builder.CloseElement();
            }

            __builder.OpenElement(18, "div");
            __builder.AddAttribute(19, "class", "sb-pagination__info");
            __builder.AddContent(20, GetPageInfo());
            __builder.CloseElement();
            __builder.AddMarkupContent(21, "\n        \n        ");
            __builder.OpenElement(22, "div");
            __builder.AddAttribute(23, "class", "sb-pagination__controls");
            __builder.OpenComponent<global::ValdeRa.VelneNix.Components.Actions.SbIconButton>(24);
            __builder.AddComponentParameter(25, "Color", (object)(SbColor)SbColor.Default);
            __builder.AddComponentParameter(26, "Variant", (object)(global::ValdeRa.VelneNix.Components.Actions.SbButtonVariant)SbButtonVariant.Ghost);
            __builder.AddComponentParameter(27, "Size", (object)(SbSize)SbSize.Sm);
            // First and previous are both disabled at index 0 or below.
            __builder.AddComponentParameter(28, "Disabled", (object)(bool)IsFirstPage);
            __builder.AddComponentParameter(29, "OnClick", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (global::System.Func<global::System.Threading.Tasks.Task>)GoToFirstPage));
            __builder.AddComponentParameter(30, "AriaLabel", (object)(FirstPageLabel ?? (string)L["FirstPage"]));
            __builder.AddComponentParameter(31, "Title", (object)(FirstPageLabel ?? (string)L["FirstPage"]));
            __builder.AddComponentParameter(32, "Class", (object)"sb-pagination__button");
            __builder.AddAttribute(33, "Icon", (global::Microsoft.AspNetCore.Components.RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<global::ValdeRa.VelneNix.Components.Common.SbIcon>(34);
                __builder2.AddComponentParameter(35, "Name", (object)"chevrons-left");
                __builder2.AddComponentParameter(36, "Mirror", (object)(bool)true);
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(37, "\n            \n            ");
            __builder.OpenComponent<global::ValdeRa.VelneNix.Components.Actions.SbIconButton>(38);
            __builder.AddComponentParameter(39, "Color", (object)(SbColor)SbColor.Default);
            __builder.AddComponentParameter(40, "Variant", (object)(global::ValdeRa.VelneNix.Components.Actions.SbButtonVariant)SbButtonVariant.Ghost);
            __builder.AddComponentParameter(41, "Size", (object)(SbSize)SbSize.Sm);
            __builder.AddComponentParameter(42, "Disabled", (object)(bool)IsFirstPage);
            __builder.AddComponentParameter(43, "OnClick", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (global::System.Func<global::System.Threading.Tasks.Task>)GoToPreviousPage));
            __builder.AddComponentParameter(44, "AriaLabel", (object)(PreviousPageLabel ?? (string)L["PreviousPage"]));
            __builder.AddComponentParameter(45, "Title", (object)(PreviousPageLabel ?? (string)L["PreviousPage"]));
            __builder.AddComponentParameter(46, "Class", (object)"sb-pagination__button");
            __builder.AddAttribute(47, "Icon", (global::Microsoft.AspNetCore.Components.RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<global::ValdeRa.VelneNix.Components.Common.SbIcon>(48);
                __builder2.AddComponentParameter(49, "Name", (object)"chevron-left");
                __builder2.AddComponentParameter(50, "Mirror", (object)(bool)true);
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
            if (ShowPageNumbers)
            {
                __builder.OpenElement(51, "div");
                __builder.AddAttribute(52, "class", "sb-pagination__pages");
                foreach (var pageNumber in GetVisiblePageNumbers())
                {
                    // -1 is the ellipsis marker from GetVisiblePageNumbers; every other value is a
                    // zero-based page index.
                    if (pageNumber == -1)
                    {
                        // Ellipsis
                        __builder.OpenElement(53, "span");
                        __builder.AddAttribute(54, "class", "sb-pagination__ellipsis");
                        __builder.OpenComponent<global::ValdeRa.VelneNix.Components.Common.SbIcon>(55);
                        __builder.AddComponentParameter(56, "Name", (object)"more-horizontal");
                        __builder.AddComponentParameter(57, "Size", (object)(SbSize)SbSize.Sm);
                        __builder.CloseComponent();
                        __builder.CloseElement();
                        continue;
                    }

                    __builder.OpenComponent<global::ValdeRa.VelneNix.Components.Actions.SbButton>(58);
                    // Only the current page is rendered filled, in the primary color.
                    __builder.AddComponentParameter(59, "Color", (object)(pageNumber == PageIndex ? SbColor.Primary : SbColor.Default));
                    __builder.AddComponentParameter(60, "Variant", (object)(pageNumber == PageIndex ? SbButtonVariant.Filled : SbButtonVariant.Ghost));
                    __builder.AddComponentParameter(61, "Size", (object)(SbSize)SbSize.Sm);
                    // Each foreach iteration has its own pageNumber, so every button's lambda
                    // navigates to its own page.
                    __builder.AddComponentParameter(62, "OnClick", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (global::System.Func<global::System.Threading.Tasks.Task>)(() => GoToPage(pageNumber))));
                    // Page numbers are zero-based internally and shown one-based, so the format
                    // receives pageNumber + 1.
                    __builder.AddAttribute(63, "aria-label", (object)string.Format(PageAriaLabelFormat ?? (string)L["PageAriaLabelFormat"], pageNumber + 1));
                    __builder.AddComponentParameter(64, "Class", (object)"sb-pagination__page");
                    __builder.AddAttribute(65, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)(__builder2 =>
                    {
                        __builder2.AddContent(66, pageNumber + 1);
                    }));
                    __builder.CloseComponent();
                }

                __builder.CloseElement();
            }

            __builder.OpenComponent<global::ValdeRa.VelneNix.Components.Actions.SbIconButton>(67);
            __builder.AddComponentParameter(68, "Color", (object)(SbColor)SbColor.Default);
            __builder.AddComponentParameter(69, "Variant", (object)(global::ValdeRa.VelneNix.Components.Actions.SbButtonVariant)SbButtonVariant.Ghost);
            __builder.AddComponentParameter(70, "Size", (object)(SbSize)SbSize.Sm);
            __builder.AddComponentParameter(71, "Disabled", (object)(bool)IsLastPage);
            __builder.AddComponentParameter(72, "OnClick", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (global::System.Func<global::System.Threading.Tasks.Task>)GoToNextPage));
            __builder.AddComponentParameter(73, "AriaLabel", (object)(NextPageLabel ?? (string)L["NextPage"]));
            __builder.AddComponentParameter(74, "Title", (object)(NextPageLabel ?? (string)L["NextPage"]));
            __builder.AddComponentParameter(75, "Class", (object)"sb-pagination__button");
            __builder.AddAttribute(76, "Icon", (global::Microsoft.AspNetCore.Components.RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<global::ValdeRa.VelneNix.Components.Common.SbIcon>(77);
                __builder2.AddComponentParameter(78, "Name", (object)"chevron-right");
                __builder2.AddComponentParameter(79, "Mirror", (object)(bool)true);
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(80, "\n            \n            ");
            __builder.OpenComponent<global::ValdeRa.VelneNix.Components.Actions.SbIconButton>(81);
            __builder.AddComponentParameter(82, "Color", (object)(SbColor)SbColor.Default);
            __builder.AddComponentParameter(83, "Variant", (object)(global::ValdeRa.VelneNix.Components.Actions.SbButtonVariant)SbButtonVariant.Ghost);
            __builder.AddComponentParameter(84, "Size", (object)(SbSize)SbSize.Sm);
            __builder.AddComponentParameter(85, "Disabled", (object)(bool)IsLastPage);
            __builder.AddComponentParameter(86, "OnClick", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (global::System.Func<global::System.Threading.Tasks.Task>)GoToLastPage));
            __builder.AddComponentParameter(87, "AriaLabel", (object)(LastPageLabel ?? (string)L["LastPage"]));
            __builder.AddComponentParameter(88, "Title", (object)(LastPageLabel ?? (string)L["LastPage"]));
            __builder.AddComponentParameter(89, "Class", (object)"sb-pagination__button");
            __builder.AddAttribute(90, "Icon", (global::Microsoft.AspNetCore.Components.RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<global::ValdeRa.VelneNix.Components.Common.SbIcon>(91);
                __builder2.AddComponentParameter(92, "Name", (object)"chevrons-right");
                __builder2.AddComponentParameter(93, "Mirror", (object)(bool)true);
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }

        /// <summary>
        /// Geçerli sayfa indeksi (sıfır tabanlı).
        /// </summary>
        [Parameter]
        public int PageIndex { get; set; }

        /// <summary>
        /// Sayfa indeksi değiştiğinde tetiklenen callback.
        /// </summary>
        [Parameter] public EventCallback<int> PageIndexChanged { get; set; }
        /// <summary>
        /// Sayfa boyutu değiştiğinde tetiklenen callback.
        /// </summary>
        [Parameter] public EventCallback<int> PageSizeChanged { get; set; }

        /// <summary>
        /// Sayfalanacak toplam öğe sayısı.
        /// </summary>
        [Parameter] public long TotalCount { get; set; }

        /// <summary>
        /// Sayfa boyutu seçicisinin etiketi.
        /// </summary>
        [Parameter] public string? PageSizeLabel { get; set; }
        /// <summary>
        /// Özel CSS sınıfları.
        /// </summary>
        [Parameter] public string? Class { get; set; }
        /// <summary>
        /// "İlk Sayfa" düğmesi için erişilebilirlik etiketi.
        /// </summary>
        [Parameter] public string? FirstPageLabel { get; set; }
        /// <summary>
        /// "Önceki Sayfa" düğmesi için erişilebilirlik etiketi.
        /// </summary>
        [Parameter] public string? PreviousPageLabel { get; set; }
        /// <summary>
        /// "Sonraki Sayfa" düğmesi için erişilebilirlik etiketi.
        /// </summary>
        [Parameter] public string? NextPageLabel { get; set; }
        /// <summary>
        /// "Son Sayfa" düğmesi için erişilebilirlik etiketi.
        /// </summary>
        [Parameter] public string? LastPageLabel { get; set; }
        /// <summary>
        /// Sayfa numaralarının erişilebilirlik etiketi şablonu (sayfa numarasıyla {0}).
        /// </summary>
        [Parameter] public string? PageAriaLabelFormat { get; set; }
        /// <summary>
        /// Sayfa bilgisi için özel "Öğe yok" metni.
        /// </summary>
        [Parameter] public string? NoItemsText { get; set; }
        /// <summary>
        /// Sayfa bilgisinin biçim şablonu ({0} = Başlangıç, {1} = Bitiş, {2} = Toplam).
        /// </summary>
        [Parameter] public string? PageInfoFormat { get; set; }
        /// <summary>
        /// Boyut seçicisi için sayfa başına gösterilecek öğe sayısı.
        /// </summary>
        [Parameter] public int PageSize { get; set; } = 10;
        /// <summary>
        /// Sayfa boyutu seçiciyi göster.
        /// </summary>
        [Parameter] public bool ShowPageSizeSelector { get; set; } = true;
        /// <summary>
        /// Boyut seçicisi için kullanılabilir seçenekler.
        /// </summary>
        [Parameter] public int[] PageSizeOptions { get; set; } = new[] { 5, 10, 25, 50, 100 };
        /// <summary>
        /// Sayfa numaralarını göster.
        /// </summary>
        [Parameter] public bool ShowPageNumbers { get; set; } = true;
        /// <summary>
        /// Ellipsis (...) göstermeden önce gösterilen maksimum sayfa numarası düğmesi sayısı.
        /// </summary>
        [Parameter] public int MaxVisiblePages { get; set; } = 5;
        /// <summary>
        /// Mobil/dar viewport'ta (≤640px) kullanılacak daha az sayıda sayfa düğmesi.
        /// </summary>
        [Parameter] public int MaxVisiblePagesMobile { get; set; } = 3;

        /// <summary>
        /// The first render uses this value, before the viewport is known.
        /// </summary>
        private int _effectiveMaxVisiblePages = 5;
        /// <summary>
        /// A per-instance id, so disposing one pagination unregisters only its own viewport
        /// watcher.
        /// </summary>
        private string _viewportWatchId = Guid.NewGuid().ToString();

        [Inject]
        private IStringLocalizer<VelneNixResource> L { get; set; } = default!;

        [Inject]
        private IJSRuntime JSRuntime { get; set; } = default!;

        /// <summary>
        /// Rounds up so a partial last page counts: 23 items at 10 per page gives 3 pages. A zero
        /// or negative size yields zero pages instead of dividing by it.
        /// </summary>
        private int TotalPages => PageSize > 0 ? (int)Math.Ceiling((double)TotalCount / PageSize) : 0;
        private bool IsFirstPage => PageIndex <= 0;
        /// <summary>
        /// With zero pages this compares against -1, so the next and last buttons are disabled even
        /// on index 0.
        /// </summary>
        private bool IsLastPage => PageIndex >= TotalPages - 1;

        /// <inheritdoc />
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // JS interop is used only after the first render, when the runtime can reach the
            // browser.
            if (firstRender)
            {
                try
                {
                    // The reference lets the script call OnViewportCompactChanged; it is released
                    // in DisposeAsync.
                    _dotNetRef = DotNetObjectReference.Create(this);
                    // Viewport watcher'ı kaydet ve ilk değeri al
                    bool isCompact = await JSRuntime.InvokeAsync<bool>("VelneNix.viewport.watchCompact", _viewportWatchId, _dotNetRef, 640);
                    // The 640 passed above is the width limit for the compact layout; the result
                    // picks which maximum the page list uses.
                    _effectiveMaxVisiblePages = isCompact ? MaxVisiblePagesMobile : MaxVisiblePages;
                    // The first render used the initial value, so a re-render is needed to apply
                    // the chosen maximum.
                    await InvokeAsync(StateHasChanged);
                }
                catch
                {
                    // If the viewport script cannot be reached, the desktop maximum is kept and
                    // the compact layout is never used.
                    _effectiveMaxVisiblePages = MaxVisiblePages;
                }
            }
        }

        [JSInvokable]
        public async Task OnViewportCompactChanged(bool isCompact)
        {
            // MaxVisiblePages and MaxVisiblePagesMobile are read only here and at first render, so
            // later changes to them take effect on the next viewport change.
            _effectiveMaxVisiblePages = isCompact ? MaxVisiblePagesMobile : MaxVisiblePages;
            // This is called from script, so the re-render is marshalled onto the renderer's
            // dispatcher.
            await InvokeAsync(StateHasChanged);
        }

        /// <inheritdoc />
        public async ValueTask DisposeAsync()
        {
            // Unregistering first stops callbacks before the reference is released; any failure is
            // ignored so disposal still releases it.
            try
            {
                await JSRuntime.InvokeVoidAsync("VelneNix.viewport.unwatchCompact", _viewportWatchId);
            }
            catch
            {
            }
            // Null when the first render never happened.
            _dotNetRef?.Dispose();
        }

        private string GetPageInfo()
        {
            // An empty list shows only the no-items text and never a range such as 1 to 0.
            if (TotalCount == 0)
            {
                return NoItemsText ?? L["NoItems"];
            }

            // The range is one-based for display. Index 2 with 10 per page and 23 items gives 21
            // to 23; the end is capped by TotalCount on the last, partial page.
            var startIndex = PageIndex * PageSize + 1;
            var endIndex = Math.Min((PageIndex + 1) * PageSize, TotalCount);
            return string.Format(PageInfoFormat ?? L["PageInfoFormat"], startIndex, endIndex, TotalCount);
        }

        /// <summary>
        /// Mevcut sayfa indeksine göre görünür sayfa numaralarını döndürür.
        /// Ellipsis (...) için -1, gerçek sayfa numaraları için 0 tabanlı indeksler.
        /// </summary>
        private IEnumerable<int> GetVisiblePageNumbers()
        {
            // Every page fits, so no ellipsis is emitted. With zero pages nothing is yielded and
            // no numbered buttons are rendered.
            if (TotalPages <= _effectiveMaxVisiblePages)
            {
                // Tüm sayfalar gösterilebilir
                for (int i = 0; i < TotalPages; i++)
                {
                    yield return i;
                }
                yield break;
            }

            // Ellipsis durumları: geçerli sayfa etrafında pencere göster
            
            if (_effectiveMaxVisiblePages <= 3)
            {
                // Ellipsis yok, sadece düğmeler
                yield return 0;
                // With three or fewer slots there is no room for ellipses, so only the first,
                // current and last pages are shown. The current page is skipped when it is the
                // first or last page, to avoid a duplicate button.
                if (PageIndex > 0 && PageIndex < TotalPages - 1)
                    yield return PageIndex;
                if (TotalPages > 1)
                    yield return TotalPages - 1;
                yield break;
            }

            // İlk sayfa
            yield return 0;

            // Pages shown on each side of the current page, after reserving slots for the first
            // page, the last page and one more. With five visible pages this is (5 - 3) / 2 = 1.
            // So index 5 of 10 pages gives the window 4–6 and the sequence 0, -1, 4, 5, 6, -1, 9.
            var halfVisible = (_effectiveMaxVisiblePages - 3) / 2;
            var rangeStart = Math.Max(1, PageIndex - halfVisible);
            var rangeEnd = Math.Min(TotalPages - 2, PageIndex + halfVisible);

            // Sayfa başında veya sonunda olduğunda penceremizi ayarla
            if (PageIndex <= halfVisible + 1)
            {
                // Near the start the window is stretched rather than centred, so the number of
                // numbered buttons stays steady. With five visible pages and 10 pages, index 1
                // gives 0, 1, 2, 3, -1, 9.
                rangeEnd = Math.Min(TotalPages - 2, _effectiveMaxVisiblePages - 2);
            }
            else if (PageIndex >= TotalPages - halfVisible - 2)
            {
                // Near the end the window is anchored to the last pages in the same way. With five
                // visible pages and 10 pages, index 8 gives 0, -1, 6, 7, 8, 9.
                rangeStart = Math.Max(1, TotalPages - _effectiveMaxVisiblePages + 1);
            }

            // İlk sayfa ile pencere başlangıcı arasında ...?
            if (rangeStart > 1)
            {
                // An ellipsis marks only a real gap; a window starting at index 1 sits directly
                // after the first page.
                yield return -1; // Ellipsis
            }

            // Pencere sayfaları
            for (int i = rangeStart; i <= rangeEnd; i++)
            {
                yield return i;
            }

            // Pencere sonu ile son sayfa arasında ...?
            if (rangeEnd < TotalPages - 2)
            {
                // Likewise, there is no ellipsis when the window already reaches the page before
                // the last.
                yield return -1; // Ellipsis
            }

            // Son sayfa
            if (TotalPages > 1)
            {
                yield return TotalPages - 1;
            }
        }

        private async Task GoToPage(int pageIndex)
        {
            // Out-of-range and unchanged indexes are ignored. This keeps "previous" on the first
            // page, and "next" or "last" with zero pages, from raising anything. The component
            // never sets PageIndex itself; the parent must feed the new value back.
            if (pageIndex >= 0 && pageIndex < TotalPages && pageIndex != PageIndex)
            {
                await PageIndexChanged.InvokeAsync(pageIndex);
            }
        }

        private Task GoToFirstPage() => GoToPage(0);
        private Task GoToPreviousPage() => GoToPage(PageIndex - 1);
        private Task GoToNextPage() => GoToPage(PageIndex + 1);
        private Task GoToLastPage() => GoToPage(TotalPages - 1);

        private async Task OnPageSizeChangedInternal(int newSize)
        {
            if (newSize != PageSize)
            {
                // The size is reported first and then the index is reset to 0, because the old
                // index may not exist at the new size. For example, index 9 of 95 items at 10 per
                // page has no counterpart at 50 per page, which gives only 2 pages. The reset is
                // raised even when the index is already 0.
                await PageSizeChanged.InvokeAsync(newSize);
                // Boyut değiştiğinde ilk sayfaya dön
                await PageIndexChanged.InvokeAsync(0);
            }
        }
    }
}
