using System;

namespace Dalrazo.ComunesApi.Atributos {
/// <summary>Dalrazo.Api: Atributo de valor de la API de valor del enum</summary>
/// <summary>
/// Asocia a un valor de enum una palabra representativa de ese valor que será
/// enviado del cliente al servidor o recibida desde el servidor desde el cliente.
/// Son la serialización bidireccional de jsons con un valor de enum..
/// </summary>
[Obsolete("En su lugar usa EnumMemberAttribute")]
[AttributeUsage(AttributeTargets.Field)]
 public class ValorApiAttribute:Attribute  { 

#region Miembros
/// <summary>Dalrazo.Api: Valor</summary>
public  string Valor {get ; private set ;}
#endregion

#region Métodos públicos
/// <summary>Dalrazo.Api: Construye un atributo de valor de API</summary>
/// <param name="p_valor" type="System.String">
/// Dalrazo.Api:
/// El valor a representar
/// </param>
public  ValorApiAttribute (string p_valor ){ 
// The private setter fixes the value at construction. The type is marked obsolete, so every usage
// is flagged in favour of EnumMemberAttribute.
Valor =p_valor ;}
#endregion
}
}
