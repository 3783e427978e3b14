// The library's browser side: the global VelneNix functions the components call through
// IJSRuntime, and the .NET methods ([JSInvokable]) they call back. Load it once per page:
// <script src="_content/ValdeRa.VelneNix/velnenix.js"></script>
(function () {
    "use strict";

    const clamp = (value, min, max) => Math.min(max, Math.max(min, value));
    const isRtl = element => getComputedStyle(element || document.documentElement).direction === "rtl";

    // Follows the pointer until it is released: move(event) on each move, end(event) once.
    function trackPointer(move, end) {
        const onMove = event => move(event);
        const onUp = event => {
            document.removeEventListener("pointermove", onMove);
            document.removeEventListener("pointerup", onUp);
            end(event);
        };
        document.addEventListener("pointermove", onMove);
        document.addEventListener("pointerup", onUp);
    }

    // element -> listener; registering an element again replaces its listener.
    const clickAwayListeners = new Map();

    // viewport watch id -> { query, listener }
    const compactWatchers = new Map();

    window.VelneNix = {
        clickAway: {
            register(element, dotNetRef, methodName) {
                if (!element) return;
                this.unregister(element);
                const listener = event => {
                    if (!element.contains(event.target)) {
                        dotNetRef.invokeMethodAsync(methodName);
                    }
                };
                clickAwayListeners.set(element, listener);
                document.addEventListener("pointerdown", listener, true);
            },
            unregister(element) {
                const listener = clickAwayListeners.get(element);
                if (listener) {
                    document.removeEventListener("pointerdown", listener, true);
                    clickAwayListeners.delete(element);
                }
            }
        },

        select: {
            // True when the space below is less than needed and there is more room above.
            shouldFlipUp(element, neededHeight) {
                if (!element) return false;
                const rect = element.getBoundingClientRect();
                const below = window.innerHeight - rect.bottom;
                const above = rect.top;
                return below < neededHeight && above > below;
            }
        },

        dialog: {
            showModal(dialog) {
                if (dialog && !dialog.open) dialog.showModal();
            },
            show(dialog) {
                if (dialog && !dialog.open) dialog.show();
            },
            close(dialog) {
                if (dialog && dialog.open) dialog.close();
            }
        },

        focus: {
            set(element) {
                if (element) element.focus();
            }
        },

        dom: {
            getBoundingRectObject(element) {
                if (!element) return null;
                const rect = element.getBoundingClientRect();
                return {
                    top: rect.top,
                    left: rect.left,
                    bottom: rect.bottom,
                    right: rect.right,
                    width: rect.width,
                    height: rect.height,
                    isRtl: isRtl(element),
                    viewportWidth: document.documentElement.clientWidth
                };
            }
        },

        popover: {
            // The total shift that keeps the popover at least `offset` pixels inside the viewport.
            // The popover is measured as rendered, with its current shift taken back out.
            constrainToViewport(anchor, popover, offset) {
                if (!popover) return { shiftX: 0, shiftY: 0 };
                const current = name => parseFloat(popover.style.getPropertyValue(name)) || 0;
                const rect = popover.getBoundingClientRect();
                const left = rect.left - current("--sb-popover-shift-x");
                const top = rect.top - current("--sb-popover-shift-y");
                const width = document.documentElement.clientWidth;
                const height = document.documentElement.clientHeight;
                const shift = (start, size, limit) =>
                    start < offset ? offset - start
                        : start + size > limit - offset ? Math.max(offset - start, limit - offset - (start + size))
                        : 0;
                return {
                    shiftX: Math.round(shift(left, rect.width, width)),
                    shiftY: Math.round(shift(top, rect.height, height))
                };
            }
        },

        slider: {
            // Reports the raw value under the pointer, from pointer down until release. Returns
            // the function that removes the listener.
            initDrag(track, dotNetRef, min, max, rtl) {
                const report = event => {
                    const rect = track.getBoundingClientRect();
                    if (rect.width === 0) return;
                    let ratio = clamp((event.clientX - rect.left) / rect.width, 0, 1);
                    if (rtl) ratio = 1 - ratio;
                    dotNetRef.invokeMethodAsync("OnSliderMove", min + ratio * (max - min));
                };
                const onDown = event => {
                    if (event.button !== 0) return;
                    event.preventDefault();
                    report(event);
                    trackPointer(report, () => { });
                };
                track.addEventListener("pointerdown", onDown);
                return () => track.removeEventListener("pointerdown", onDown);
            }
        },

        splitPane: {
            // Reports the divider position in percent of the container until release, then EndDrag.
            startDrag(container, dotNetRef, orientation) {
                const horizontal = orientation === "horizontal";
                const rtl = horizontal && isRtl(container);
                const previousSelect = document.body.style.userSelect;
                document.body.style.userSelect = "none";
                trackPointer(event => {
                    const rect = container.getBoundingClientRect();
                    const position = horizontal
                        ? (rtl ? rect.right - event.clientX : event.clientX - rect.left) / rect.width
                        : (event.clientY - rect.top) / rect.height;
                    dotNetRef.invokeMethodAsync("UpdatePosition", clamp(position * 100, 0, 100));
                }, () => {
                    document.body.style.userSelect = previousSelect;
                    dotNetRef.invokeMethodAsync("EndDrag");
                });
            }
        },

        resizable: {
            // Reports the pointer position while it moves, then StopResize on release.
            startResize(dotNetRef) {
                const previousSelect = document.body.style.userSelect;
                document.body.style.userSelect = "none";
                trackPointer(event => {
                    dotNetRef.invokeMethodAsync("OnResizeMove", event.clientX, event.clientY);
                }, () => {
                    document.body.style.userSelect = previousSelect;
                    dotNetRef.invokeMethodAsync("StopResize");
                });
            }
        },

        dataGrid: {
            // Reports column widths while the pointer moves, then the final width on release.
            startResize(dotNetRef, field, clientX, startWidth, minWidth, maxWidth) {
                const min = Number(minWidth);
                const max = Number(maxWidth);
                const direction = isRtl(document.documentElement) ? -1 : 1;
                const widthAt = event => Math.round(clamp(startWidth + (event.clientX - clientX) * direction, min, max));
                let width = startWidth;
                trackPointer(event => {
                    width = widthAt(event);
                    dotNetRef.invokeMethodAsync("OnColumnResizing", field, width);
                }, () => dotNetRef.invokeMethodAsync("OnColumnResizeComplete", field, width));
            },

            // Saves base64 content under the file name.
            downloadFile(filename, base64, mimeType) {
                const bytes = Uint8Array.from(atob(base64), c => c.charCodeAt(0));
                const url = URL.createObjectURL(new Blob([bytes], { type: mimeType }));
                const link = document.createElement("a");
                link.href = url;
                link.download = filename;
                document.body.appendChild(link);
                link.click();
                link.remove();
                setTimeout(() => URL.revokeObjectURL(url), 0);
            }
        },

        viewport: {
            // Answers whether the viewport is at most maxWidth pixels wide, and calls back
            // OnViewportCompactChanged whenever that changes.
            watchCompact(id, dotNetRef, maxWidth) {
                this.unwatchCompact(id);
                const query = window.matchMedia(`(max-width: ${maxWidth}px)`);
                const listener = event => dotNetRef.invokeMethodAsync("OnViewportCompactChanged", event.matches);
                query.addEventListener("change", listener);
                compactWatchers.set(id, { query, listener });
                return query.matches;
            },
            unwatchCompact(id) {
                const watcher = compactWatchers.get(id);
                if (watcher) {
                    watcher.query.removeEventListener("change", watcher.listener);
                    compactWatchers.delete(id);
                }
            }
        }
    };
})();
