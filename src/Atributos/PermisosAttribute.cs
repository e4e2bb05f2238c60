using System;

using Microsoft.AspNetCore.Authorization;

namespace Dalrazo.ComunesApi.Atributos {
/// <summary>Dalrazo.Api: Atributo de previlegios necesarios para acceder a determinado servicio</summary>
/// <summary>
/// Previlegios necesarios para acceder a un servicio
/// A nivel de método, la lista de previlegios del método sobreescribe la del controlador, no se suman
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = false)]
 public class PermisosAttribute:AuthorizeAttribute  { 

#region Métodos públicos
/// <summary>Dalrazo.Api: Construye un atributo de previlegios para usar en una clase o en un método</summary>
/// <param name="p_permisos" type="System.String">
/// Dalrazo.Api:
/// La lista cma separada de todos los nombres de los privilegios necesarios
/// </param>
public  PermisosAttribute (string p_permisos ):base (p_permisos ){ }
#endregion
}
}
