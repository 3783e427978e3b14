// The rich text editor's browser side, imported by SbEditorInterop: one Quill editor per
// container, kept by id. It loads Quill (snow theme), marked (Markdown to HTML) and turndown
// (HTML to Markdown) from the library's wwwroot/lib on first use, and calls back the editor's
// [JSInvokable] methods: OnEditorChangeAsync(html, text), OnSelectionChange(formats),
// OnEditorFocusAsync() and OnEditorBlurAsync().

const lib = new URL("./lib/", import.meta.url);
const editors = new Map();
let nextId = 0;
let dependencies;

function loadScript(path) {
    return new Promise((resolve, reject) => {
        const script = document.createElement("script");
        script.src = new URL(path, lib).href;
        script.onload = resolve;
        script.onerror = () => reject(new Error(`Could not load ${script.src}`));
        document.head.appendChild(script);
    });
}

function loadDependencies() {
    dependencies ??= (async () => {
        const href = new URL("quill/quill.snow.css", lib).href;
        if (!document.querySelector(`link[href="${href}"]`)) {
            const link = document.createElement("link");
            link.rel = "stylesheet";
            link.href = href;
            document.head.appendChild(link);
        }
        if (!window.Quill) await loadScript("quill/quill.js");
        if (!window.marked) await loadScript("marked/marked.umd.js");
        if (!window.TurndownService) await loadScript("turndown/turndown.browser.umd.js");
        registerFormats();
    })();
    return dependencies;
}

// Links keep the target and rel they are given (Quill's own link always opens a new tab). Such a
// link's value is { href, target, rel }, so both survive in the editor's content.
function registerFormats() {
    const Link = Quill.import("formats/link");
    const parts = value => typeof value === "object" && value ? value : { href: value };
    class SbLink extends Link {
        static create(value) {
            const node = super.create(parts(value).href);
            SbLink.setTargetAndRel(node, parts(value));
            return node;
        }

        static formats(node) {
            const href = node.getAttribute("href");
            const target = node.getAttribute("target");
            const rel = node.getAttribute("rel");
            return target || rel ? { href, target, rel } : href;
        }

        static setTargetAndRel(node, { target, rel }) {
            target ? node.setAttribute("target", target) : node.removeAttribute("target");
            rel ? node.setAttribute("rel", rel) : node.removeAttribute("rel");
        }

        format(name, value) {
            if (name !== this.statics.blotName || !value) return super.format(name, value);
            this.domNode.setAttribute("href", this.constructor.sanitize(parts(value).href));
            SbLink.setTargetAndRel(this.domNode, parts(value));
        }
    }
    Quill.register("formats/link", SbLink, true);
}

const markdownToHtml = markdown => (window.marked.parse ?? window.marked.marked.parse)(markdown);
const htmlToMarkdown = html => new TurndownService({ headingStyle: "atx", codeBlockStyle: "fenced" }).turndown(html);

const editor = id => {
    const entry = editors.get(id);
    if (!entry) throw new Error(`No editor ${id}`);
    return entry;
};

// getSemanticHTML writes every space as &nbsp;; all but the last of a run become spaces again.
const html = quill => quill.getLength() <= 1 && !quill.root.querySelector("img")
    ? ""
    : quill.getSemanticHTML().replace(/((?:&nbsp;)*)&nbsp;/g, "$1 ");
const text = quill => quill.getText().replace(/\n$/, "");

function setHtml(entry, value) {
    entry.quill.setContents(entry.quill.clipboard.convert({ html: value }), "silent");
}

function reportFormats(entry) {
    const range = entry.quill.getSelection();
    if (range) entry.dotNetRef.invokeMethodAsync("OnSelectionChange", entry.quill.getFormat(range));
}

// Paste clean-up: plain text replaces the paste; otherwise pasted styles and images are dropped
// as the options say. Content set through setContent is not touched.
function installPasteCleanup(entry) {
    const { quill } = entry;
    quill.root.addEventListener("paste", event => {
        const options = entry.paste ?? {};
        if (options.plainText) {
            event.preventDefault();
            event.stopImmediatePropagation();
            const pasted = event.clipboardData.getData("text/plain");
            const range = quill.getSelection(true);
            quill.deleteText(range.index, range.length, "user");
            quill.insertText(range.index, pasted, "user");
            quill.setSelection(range.index + pasted.length, 0, "silent");
            return;
        }
        entry.pasting = true;
        setTimeout(() => entry.pasting = false);
    }, true);

    const Delta = Quill.import("delta");
    quill.clipboard.addMatcher(Node.ELEMENT_NODE, (node, delta) => {
        const options = entry.paste ?? {};
        if (!entry.pasting) return delta;
        return new Delta(delta.ops
            .filter(op => !(options.removeImages && op.insert && op.insert.image))
            .map(op => {
                if (!options.removeStyles || !op.attributes) return op;
                const { color, background, font, size, ...attributes } = op.attributes;
                return Object.keys(attributes).length ? { ...op, attributes } : { insert: op.insert };
            }));
    });
}

export async function initialize(container, dotNetRef, options) {
    await loadDependencies();
    const quill = new Quill(container, {
        theme: options.theme || "snow",
        placeholder: options.placeholder ?? "",
        readOnly: options.readOnly,
        modules: { toolbar: false }
    });
    const id = `sb-editor-${++nextId}`;
    const entry = { quill, container, dotNetRef, paste: options.pasteCleanup };
    editors.set(id, entry);
    setDirection(id, options.direction);
    installPasteCleanup(entry);

    quill.on("text-change", (delta, old, source) => {
        if (source !== "silent") dotNetRef.invokeMethodAsync("OnEditorChangeAsync", html(quill), text(quill));
    });
    quill.on("editor-change", () => reportFormats(entry));
    quill.on("selection-change", (range, oldRange) => {
        if (range && !oldRange) dotNetRef.invokeMethodAsync("OnEditorFocusAsync");
        if (!range && oldRange) dotNetRef.invokeMethodAsync("OnEditorBlurAsync");
    });
    return id;
}

export function setContent(id, content, mode) {
    const entry = editor(id);
    if (mode === "PlainText") entry.quill.setText(content ?? "", "silent");
    else setHtml(entry, mode === "Markdown" ? markdownToHtml(content ?? "") : content ?? "");
}

export function getContent(id, mode) {
    const { quill } = editor(id);
    if (mode === "PlainText") return text(quill);
    return mode === "Markdown" ? htmlToMarkdown(html(quill)) : html(quill);
}

// A true value, or the value already applied (such as the same list type), removes the format.
export function format(id, name, value) {
    const { quill } = editor(id);
    const current = quill.getFormat(quill.getSelection(true))[name];
    if ((value === true && current) || (typeof value === "string" && current === value && name !== "align")) value = false;
    quill.format(name, value, "user");
}

// A link's target and rel are reported beside it, as "target" and "rel".
export function getFormat(id) {
    const { quill } = editor(id);
    const formats = quill.getFormat(quill.getSelection(true));
    if (formats.link && typeof formats.link === "object") {
        const { href, target, rel } = formats.link;
        Object.assign(formats, { link: href, target, rel });
    }
    return formats;
}

export function clearFormatting(id) {
    const { quill } = editor(id);
    const range = quill.getSelection(true);
    if (range.length) quill.removeFormat(range.index, range.length, "user");
    else quill.formatLine(range.index, 1, { header: false, list: false, align: false, blockquote: false, "code-block": false }, "user");
}

export function getSelectionText(id) {
    const { quill } = editor(id);
    const range = quill.getSelection(true);
    return quill.getText(range.index, range.length);
}

export function insertLink(id, url, linkText, target, rel) {
    const { quill } = editor(id);
    const range = quill.getSelection(true);
    const link = target || rel ? { href: url, target, rel } : url;
    if (range.length) {
        quill.formatText(range.index, range.length, "link", link, "user");
        return;
    }
    const shown = linkText || url;
    quill.insertText(range.index, shown, "link", link, "user");
    quill.setSelection(range.index + shown.length, 0, "silent");
}

export function insertImage(id, url, alt, width, height) {
    const { quill } = editor(id);
    const range = quill.getSelection(true);
    quill.insertEmbed(range.index, "image", url, "user");
    const attributes = Object.fromEntries(Object.entries({ alt, width, height }).filter(([, value]) => value));
    if (Object.keys(attributes).length) quill.formatText(range.index, 1, attributes, "user");
    quill.setSelection(range.index + 1, 0, "silent");
}

export function insertHtml(id, value) {
    const { quill } = editor(id);
    const range = quill.getSelection(true);
    quill.clipboard.dangerouslyPasteHTML(range.index, value, "user");
}

export function undo(id) { editor(id).quill.history.undo(); }

export function redo(id) { editor(id).quill.history.redo(); }

export function setEnabled(id, enabled) { editor(id).quill.enable(enabled); }

export function setDirection(id, direction) {
    const { quill, container } = editor(id);
    container.setAttribute("dir", direction);
    quill.root.setAttribute("dir", direction);
}

export function setPasteCleanupOptions(id, options) { editor(id).paste = options; }

export function focus(id) { editor(id).quill.focus(); }

export function destroy(id) {
    const entry = editors.get(id);
    if (!entry) return;
    entry.quill.off("text-change");
    entry.quill.off("editor-change");
    entry.quill.off("selection-change");
    entry.container.innerHTML = "";
    editors.delete(id);
}
