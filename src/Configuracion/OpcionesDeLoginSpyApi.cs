namespace Dalrazo.ComunesApi.Configuracion {
/// <summary>Dalrazo.Api: Configuración del script de login de Spy.API</summary>
public class OpcionesDeLoginSpyApi{ 

#region Miembros
/// <summary>Dalrazo.Api: Ruta de invocación al script de Login</summary>
public string UriLogin { get; set; } = null;
#endregion
}
}
