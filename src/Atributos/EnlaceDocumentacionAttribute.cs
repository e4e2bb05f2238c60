using System;

namespace Dalrazo.ComunesApi.Atributos {
/// <summary>Dalrazo.Api: Enlace a la documentación</summary>
 [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
 public class EnlaceDocumentacionAttribute: Attribute  { 

#region Miembros
/// <summary>Dalrazo.Api: Descripción</summary>
private readonly string descripcion;
#endregion

#region Propiedades
/// <summary>Dalrazo.Api: Descripción como solo lectura</summary>
public  string Descripcion {get => descripcion ;}
/// <summary>Dalrazo.Api: URL como solo lectura</summary>
public  string Url {get => url ;}
#endregion

#region Miembros
/// <summary>Dalrazo.Api: Propiedad de la URl</summary>
private readonly string url;
#endregion

#region Métodos públicos
/// <summary>Dalrazo.Api: Construye el enlace de documentación</summary>
/// <param name="p_descripcion" type="System.String">
/// Dalrazo.Api:
/// La descripción del enlace
/// </param>
/// <param name="p_url" type="System.String">
/// Dalrazo.Api:
/// La url del enlace
/// </param>
public  EnlaceDocumentacionAttribute (string p_descripcion ,string p_url ){ 

// Both values are stored as given, with no check, so a null description or url reaches Descripcion
// and Url unchanged.
descripcion =p_descripcion ;
url =p_url ;}
#endregion
}
}
