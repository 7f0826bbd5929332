// Lector de codigo de barras en modo teclado: junta las teclas que llegan rapido y entrega el codigo al pulsar Enter.
window.obbetixBarcodeScanner = (function () {
    let dotnetRef = null, buffer = "", ultimaTecla = 0;
    function onKeyDown(e) {
        const ahora = Date.now();
        if (ahora - ultimaTecla > 50) buffer = "";
        ultimaTecla = ahora;
        if (e.key === "Enter") {
            if (buffer.length >= 3 && dotnetRef) dotnetRef.invokeMethodAsync("OnBarcodeScannedFromJs", buffer);
            buffer = "";
        } else if (e.key.length === 1) {
            buffer += e.key;
        }
    }
    return {
        init: function (ref) {
            document.removeEventListener("keydown", onKeyDown, true);
            dotnetRef = ref;
            document.addEventListener("keydown", onKeyDown, true);
        },
        dispose: function () { document.removeEventListener("keydown", onKeyDown, true); dotnetRef = null; }
    };
})();

// Guarda la paleta elegida para el proximo arranque (mismas claves que ThemeService).
window.applyObbetixTheme = function (key, primary, secondary, background, appbar, surface) {
    localStorage.setItem("obbetix_theme_palette", key);
    localStorage.setItem("obbetix_theme_primary", primary);
    localStorage.setItem("obbetix_theme_secondary", secondary);
    localStorage.setItem("obbetix_theme_bg", background);
    localStorage.setItem("obbetix_theme_appbar", appbar);
    localStorage.setItem("obbetix_theme_surface", surface);
};
