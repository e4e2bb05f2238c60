/* Dalrazo.Api: Script de la interfaz de documentación (Swagger UI), inyectado por ConfiguraDocumentacion. */
window.addEventListener("load", function () {
    document.body.classList.add("spyswaui");
});
