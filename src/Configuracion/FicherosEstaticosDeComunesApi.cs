namespace Dalrazo.ComunesApi.Configuracion {
/// <summary>Dalrazo.Api: Marca este ensamblado para que UseLibsStaticFiles sirva su wwwroot incrustado (js/spyswaui.js de la documentación)</summary>
 public class FicherosEstaticosDeComunesApi : IStaticFileLib{ 
}
}
