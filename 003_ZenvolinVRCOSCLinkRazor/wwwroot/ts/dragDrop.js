// Pointer-driven drag and drop for DropArea (DragDrop/DropArea.razor.cs).
// A drag starts on an element with data-draggable="tags"; data-droptags on its descendants add
// tags. Its data is read from data-dropvalue (key "") and data-dropvalue-<key> attributes on it
// and its descendants. A registered zone (data-droparea="tags") that shares a tag is offered the
// drag through NotifyDragOver, innermost zone first; the first to accept gets NotifyDragEnd on
// drop, the other zones NotifyDragLeave.

const zones = new Map();
let drag = null;

export function registerDropZone(element, dotnetRef) {
    zones.set(element, dotnetRef);
}

export function unregisterDropZone(element) {
    zones.delete(element);
}

const tagsOf = value => (value ?? '').split(',').map(x => x.trim()).filter(x => x);

function parse(value) {
    try { return JSON.parse(value); } catch { return value; }
}

function begin(state, e) {
    const source = state.source;
    const elements = [source, ...source.querySelectorAll('*')];
    state.tags = new Set(tagsOf(source.dataset.draggable));
    state.data = {};
    for (const element of elements) {
        tagsOf(element.dataset.droptags).forEach(x => state.tags.add(x));
        for (const attribute of element.attributes) {
            if (attribute.name === 'data-dropvalue') state.data[''] ??= parse(attribute.value);
            else if (attribute.name.startsWith('data-dropvalue-')) state.data[attribute.name.substring(15)] ??= parse(attribute.value);
        }
    }
    const rect = source.getBoundingClientRect();
    state.size = { x: rect.x, y: rect.y, width: rect.width, height: rect.height };
    state.offset = { x: e.clientX - rect.x, y: e.clientY - rect.y };
    state.ghost = source.cloneNode(true);
    Object.assign(state.ghost.style, {
        position: 'fixed', pointerEvents: 'none', zIndex: 2000, opacity: 0.75, width: `${rect.width}px`, margin: 0,
    });
    document.body.append(state.ghost);
    source.classList.add('dragging');
    document.body.classList.add('no-select');
    state.started = true;
}

function args(state, zone, e) {
    const rect = zone.getBoundingClientRect();
    return {
        clientX: e.clientX, clientY: e.clientY, offsetX: e.clientX - rect.x, offsetY: e.clientY - rect.y,
        ctrlKey: e.ctrlKey, shiftKey: e.shiftKey, altKey: e.altKey, metaKey: e.metaKey,
        button: e.button, buttons: e.buttons, draggedSize: state.size, data: state.data,
    };
}

function zonesAt(state, x, y) {
    const found = [];
    for (const element of document.elementsFromPoint(x, y)) {
        for (let zone = element.closest('[data-droparea]'); zone; zone = zone.parentElement?.closest('[data-droparea]')) {
            if (zones.has(zone) && !found.includes(zone) && tagsOf(zone.dataset.droparea).some(x => state.tags.has(x)))
                found.push(zone);
        }
    }
    return found;
}

async function over(state, e) {
    const offered = [];
    let accepted = null;
    for (const zone of zonesAt(state, e.clientX, e.clientY)) {
        offered.push(zone);
        if (await zones.get(zone)?.invokeMethodAsync('NotifyDragOver', args(state, zone, e))) {
            accepted = zone;
            break;
        }
    }
    for (const zone of state.offered.filter(x => !offered.includes(x)))
        await zones.get(zone)?.invokeMethodAsync('NotifyDragLeave', args(state, zone, e));
    state.offered = offered;
    state.accepted = accepted;
}

// Pointer moves come faster than the zones answer: one evaluation runs at a time, on the latest move.
function queue(state, e) {
    state.latest = e;
    state.running ??= (async () => {
        while (state.latest) {
            const next = state.latest;
            state.latest = null;
            await over(state, next);
        }
        state.running = null;
    })();
}

async function end(state, e) {
    state.ghost.remove();
    state.source.classList.remove('dragging');
    document.body.classList.remove('no-select');
    state.latest = null;
    await state.running;
    for (const zone of state.offered) {
        const method = zone === state.accepted ? 'NotifyDragEnd' : 'NotifyDragLeave';
        await zones.get(zone)?.invokeMethodAsync(method, args(state, zone, e));
    }
}

document.addEventListener('pointerdown', e => {
    const source = e.button === 0 ? e.target.closest('[data-draggable]') : null;
    if (!source || e.target.closest('input, textarea, select, button, a, [contenteditable]')) return;
    drag = { source, startX: e.clientX, startY: e.clientY, started: false, offered: [], accepted: null };
});

document.addEventListener('pointermove', e => {
    if (!drag) return;
    if (!drag.started) {
        if (Math.hypot(e.clientX - drag.startX, e.clientY - drag.startY) < 5) return;
        begin(drag, e);
    }
    drag.ghost.style.left = `${e.clientX - drag.offset.x}px`;
    drag.ghost.style.top = `${e.clientY - drag.offset.y}px`;
    queue(drag, e);
});

document.addEventListener('pointerup', e => {
    const state = drag;
    drag = null;
    if (state?.started) end(state, e);
});
