using System;
using System.Net;

namespace Dalrazo.ComunesApi.Atributos {
/// <summary>Dalrazo.Api: Atributo de respuesta del servicio</summary>
public class RespuestaAttribute : Attribute{ 

#region Miembros
/// <summary>Dalrazo.Api: Código de estado de la respuesta</summary>
public int CodigoDeEstado {get ; init ;}
/// <summary>Dalrazo.Api: Descripción de la respuesta</summary>
public string Descripcion {get ; init ;}
#endregion

#region Métodos públicos
/// <summary>Dalrazo.Api: Construye un atributo de respuesta de servicio usando un Enum de respuesta del servidor</summary>
/// <param name="p_codigoDeEstado" type="System.Net.HttpStatusCode">
/// Dalrazo.Api:
/// Código de estado
/// </param>
/// <param name="p_descripcion" type="System.String">
/// Dalrazo.Api:
/// Descripción
/// </param>
public  RespuestaAttribute (HttpStatusCode p_codigoDeEstado ,string p_descripcion ):this ((int ) p_codigoDeEstado ,p_descripcion ){ }
/// <summary>Dalrazo.Api: Construye un atributo de respuesta de servicio</summary>
/// <param name="p_codigoDeEstado" type="System.Int32">
/// Dalrazo.Api:
/// Código de estado
/// </param>
/// <param name="p_descripcion" type="System.String">
/// Dalrazo.Api:
/// Descripción
/// </param>
public  RespuestaAttribute (int p_codigoDeEstado ,string p_descripcion ){ 

// Both constructors end here. The HttpStatusCode overload casts its enum, so
// HttpStatusCode.NotFound arrives as 404. Codes outside the enum can be passed directly as an int.
CodigoDeEstado =p_codigoDeEstado ;
Descripcion =p_descripcion ;}
#endregion
}
}
