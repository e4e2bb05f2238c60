using System;

namespace Dalrazo.ComunesApi.Atributos {
/// <summary>Dalrazo.Api: Propiedades de un enpoint</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
 public class ControladorAttribute:Attribute  { 

#region Miembros
/// <summary>Dalrazo.Api: El destino del middleware activado por el endpoint</summary>
public  string Controlador {get ; init ;}
/// <summary>
/// A constant so it can be passed as the Controlador argument, since attribute arguments must be
/// compile-time constants.
/// </summary>
public  const  string OraManagedDA ="OraManagedDA" ;
#endregion

#region Métodos públicos
/// <summary>Dalrazo.Api: Construye un atributo de controlador</summary>
/// <param name="p_controlador" type="System.String">
/// Dalrazo.Api:
/// El controlador
/// </param>
public  ControladorAttribute (string p_controlador ){ 
Controlador =p_controlador ;}
#endregion
}
}
