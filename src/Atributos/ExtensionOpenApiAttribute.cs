using System;

namespace Dalrazo.ComunesApi.Atributos {
/// <summary>Dalrazo.Api: Atributo de extensión para la documentación</summary>
/// <summary>
/// Este atributo sirve para añadir extensiones al OpenApi que documentarán el API
/// Básicamente, serán pares clave valor.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
 public class ExtensionOpenApiAttribute:Attribute  { 

#region Miembros
/// <summary>Dalrazo.Api: Extensión</summary>
public  string Extension {get ; init ;}
/// <summary>Dalrazo.Api: Valor</summary>
public  object Valor {get ; init ;}
#endregion

#region Métodos públicos
/// <summary>Dalrazo.Api: Construye un atributo de extensión</summary>
public  ExtensionOpenApiAttribute (string p_extension ,object p_valor ){ 
// AllowMultiple lets one class carry several extensions. Each instance holds one key and one
// value, stored without validation.
Extension =p_extension ;
Valor =p_valor ;}
#endregion
}
}
