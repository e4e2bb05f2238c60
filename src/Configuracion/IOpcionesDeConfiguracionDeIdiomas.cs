namespace Dalrazo.ComunesApi.Configuracion {
/// <summary>Dalrazo.Api: Configuración de los idiomas de la API</summary>
 public interface IOpcionesDeConfiguracionDeIdiomas{ 
}
}
