// Helpers the components call through IJSRuntime.
window.sessionStorageHelper = {
    get: (key) => sessionStorage.getItem(key),
    set: (key, value) => sessionStorage.setItem(key, value),
    remove: (key) => sessionStorage.removeItem(key)
};

window.scrollIntoViewIfNeeded = (el) => {
    if (el) el.scrollIntoView({ block: 'nearest', behavior: 'instant' });
};

window.blazorScrollListToIndex = (listEl, index) => {
    if (!listEl || listEl.children.length === 0) return;
    listEl.children[Math.max(0, Math.min(index, listEl.children.length - 1))].scrollIntoView({ block: 'nearest' });
};
