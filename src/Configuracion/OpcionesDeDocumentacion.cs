namespace Dalrazo.ComunesApi.Configuracion {
/// <summary>Dalrazo.Api: Configuración de la documentación de la API</summary>
public class OpcionesDeDocumentacion{ 

#region Miembros
/// <summary>
/// Defaults to false, so it reads as disabled unless configuration sets it.
/// </summary>
public bool Habilitada { get; set; } = false;
public string Titulo { get; set; } = null;
public string Descripcion { get; set; } = null;
/// <summary>Dalrazo.Api: En el caso de que se vaya a servir en un reverse proxy con subruta, esta ruta es la que se incluye en la URL de documetación para que que Swagger sepa donde están los enlaces (además de la default /favicon.ico)</summary>
public string Ruta { get; set; } = null;
#endregion
}
}
