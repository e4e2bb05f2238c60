namespace Dalrazo.ComunesApi.Configuracion {
/// <summary>Dalrazo.Api: Configuración de las trazas de la API</summary>
 public interface IOpcionesDeConfiguracionDeTrazas{ 
}
}
