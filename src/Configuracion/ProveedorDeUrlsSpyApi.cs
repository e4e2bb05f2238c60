using Dalrazo.Bd.Paquetes;
using Dalrazo.ComunesApi.Servicios;

namespace Dalrazo.ComunesApi.Configuracion {
/// <summary>Dalrazo.Api: Proveedor de las URLs de los servicios estáticos de la API</summary>
 public class ProveedorDeUrlsSpyApi{ 

#region Miembros
/// <summary>Dalrazo.Api: Unidad de trabajo para consultar los parámetros</summary>
private readonly IUnidadDeTrabajo unidadDeTrabajo;
#endregion

#region Constructores
/// <summary>Dalrazo.Api: Construye el proveedor de las URLs API</summary>
/// <param name="p_unidadDeTrabajo" type="Dalrazo.ComunesApi.Servicios.IUnidadDeTrabajo">
/// Dalrazo.Api:
/// Unidad de trabajo usable para obtener los parámetros
/// </param>
public ProveedorDeUrlsSpyApi (IUnidadDeTrabajo p_unidadDeTrabajo){ 

// Shared unit of work; DameUrl reuses its current transaction when there is one.
unidadDeTrabajo = p_unidadDeTrabajo ;}
#endregion

#region Métodos privados
/// <summary>Dalrazo.Api: Devuelve el nombre del parámetro que coresponde a cada Api</summary>
private string NombreParam (ProveedorDeUrlsSpyApi.Api p_api){ 
switch (p_api) {
case Api .Tareas :
// Name of the database parameter holding the Tareas URL. Each new Api value needs its own name
// here.
return "DALRAZO_API_URL_TAREAS";
default:
// Api values without a case throw NotImplementedException.
throw new System.NotImplementedException();
}
}
#endregion

#region Métodos públicos
/// <summary>Dalrazo.Api: Obtiene la URL del API solicitada</summary>
/// <param name="p_api" type="Dalrazo.ComunesApi.Configuracion.ProveedorDeUrlsSpyApi.Api">
/// Dalrazo.Api:
/// Cliente de API
/// </param>
/// <returns type="System.String">
/// Dalrazo.Api:
/// La URL del API
/// </returns>
public string DameUrl (ProveedorDeUrlsSpyApi.Api p_api){ if (unidadDeTrabajo .Transaccion ==null ){ 
// With no current transaction, the read is wrapped in Ejecuta. Inside one, it runs directly on the
// caller's transaction.
return unidadDeTrabajo .Ejecuta (()=>{return Param_pkg.DAME_PARAM (unidadDeTrabajo .Transaccion ,NombreParam (p_api ));}) ;}
else {return Param_pkg .DAME_PARAM (unidadDeTrabajo .Transaccion ,NombreParam (p_api ));}}
#endregion

#region Definición de Tipos
/// <summary>Dalrazo.Api: Clientes hacia los que se desea obtener la URl de una API</summary>
public enum Api{
/// <summary>
/// Adding a value requires a matching case in NombreParam.
/// </summary>
Tareas
}
#endregion
}
}
