namespace Dalrazo.ComunesApi.Configuracion {
/// <summary>Dalrazo.Api: Configuración del uso de documentación de la API</summary>
 public interface IOpcionesDeConfiguracionDeDocumentacion{ 

#region Métodos
/// <summary>Dalrazo.Api: Configura esta API para que no use la documentación</summary>
void  Quita ();
/// <summary>Dalrazo.Api: Configura esta API para que use la documentación</summary>
void  Usa ();
#endregion
}
}
