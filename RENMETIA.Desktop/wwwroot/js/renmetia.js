// Lector de codigo de barras en modo teclado: junta las teclas que llegan rapido y entrega el codigo al pulsar Enter.
window.renmetiaBarcodeScanner = (function () {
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
        init: function (ref) { dotnetRef = ref; document.addEventListener("keydown", onKeyDown, true); },
        dispose: function () { document.removeEventListener("keydown", onKeyDown, true); dotnetRef = null; }
    };
})();
