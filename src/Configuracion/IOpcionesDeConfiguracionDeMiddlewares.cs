namespace Dalrazo.ComunesApi.Configuracion {
/// <summary>Dalrazo.Api: Configuración de los middlewares de la API</summary>
 public interface IOpcionesDeConfiguracionDeMiddlewares{ 
}
}
