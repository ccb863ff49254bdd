// Helpers the Razor library calls through JsHelpers. Bootstrap's bundle must be loaded first.

export function scrollTo(selector, top, duration) {
    document.querySelector(selector)?.scrollTo({ top, behavior: duration > 0 ? 'smooth' : 'instant' });
}

// mode: "visible" (in the viewport), "above" or "below" it; threshold in pixels.
export function checkVisible(selector, threshold, mode) {
    const element = document.querySelector(selector);
    if (!element) return false;
    const rect = element.getBoundingClientRect();
    const height = Math.max(document.documentElement.clientHeight, window.innerHeight);
    const above = rect.bottom - threshold < 0;
    const below = rect.top - height + threshold >= 0;
    return mode === 'above' ? above : mode === 'below' ? below : !above && !below;
}

// state: true collapses the element, false expands it.
export function collapse(element, state) {
    const instance = bootstrap.Collapse.getOrCreateInstance(element, { toggle: false });
    state ? instance.hide() : instance.show();
}

// Switches the element between its "hide" and "show" classes, animated over millis.
export function customCollapse(element, state, millis) {
    element.style.transitionDuration = `${millis}ms`;
    element.classList.toggle('hide', state);
    element.classList.toggle('show', !state);
}

function box(rect) {
    return { x: rect.x, y: rect.y, width: rect.width, height: rect.height };
}

export function getBoundingBox(element) {
    return box(element.getBoundingClientRect());
}

// One box per child of the element.
export function getBoundingBoxes(element) {
    return Array.from(element.children, child => box(child.getBoundingClientRect()));
}

export function enableTooltips(elements) {
    for (const element of elements) bootstrap.Tooltip.getOrCreateInstance(element);
}

// Bootstrap closes by itself only the dropdowns toggled through data-bs-toggle; a dropdown opened
// here closes on the next click outside its toggle (an item's click included).
export function dropdown(element, action, placement, autoClose) {
    const options = {};
    if (placement) options.popperConfig = { placement };
    if (autoClose) options.autoClose = autoClose;
    const instance = bootstrap.Dropdown.getOrCreateInstance(element, options);
    instance[action]();
    if (element.getAttribute('aria-expanded') !== 'true') return;
    const close = e => {
        if (element.contains(e.target)) return;
        document.removeEventListener('click', close, true);
        instance.hide();
    };
    element.addEventListener('hidden.bs.dropdown', () => document.removeEventListener('click', close, true), { once: true });
    setTimeout(() => document.addEventListener('click', close, true));
}

// Shows a Bootstrap toast in the layout's toast container; it is removed once hidden. A null or
// negative autoHideMs keeps it until it is closed.
export function createToast(id, html, autoHideMs) {
    const container = document.querySelector('.toast-container');
    if (!container) return;
    const template = document.createElement('template');
    template.innerHTML = html.trim();
    const toast = template.content.firstElementChild;
    toast.id = id;
    container.append(toast);
    toast.addEventListener('hidden.bs.toast', () => toast.remove());
    const autohide = autoHideMs != null && autoHideMs >= 0;
    bootstrap.Toast.getOrCreateInstance(toast, { autohide, delay: autohide ? autoHideMs : 0 }).show();
}

// Replaces the content of the toast with that id, keeping the toast itself.
export function updateToast(id, html) {
    const toast = document.getElementById(id);
    if (!toast) return;
    const template = document.createElement('template');
    template.innerHTML = html.trim();
    toast.innerHTML = template.content.firstElementChild.innerHTML;
}

export function setAttribute(selector, name, value) {
    for (const element of document.querySelectorAll(selector)) element.setAttribute(name, value);
}

// Calls the named methods (e.g. focus, select) on the element or on its match of selector.
export function trigger(element, selector, eventNames) {
    const target = selector ? element.querySelector(selector) : element;
    for (const name of eventNames) target?.[name]?.();
}
