using System;
using System.Reflection;
using System.Runtime.Serialization;

using Dalrazo.ComunesApi.Atributos;
using Dalrazo.ComunesApi.Excepciones;

namespace Dalrazo.ComunesApi.Utilidades {
/// <summary>Dalrazo.Api: Extensiones de los enum para su representación en el API</summary>
 public static class ExtensionesDeEnum{ 

#region Métodos públicos
/// <summary>Dalrazo.Api: Obtiene el valor del enum cuyo valor de API (EnumMemberAttribute, o si no ValorApiAttribute, o si no su nombre) es el texto, sin distinguir mayúsculas</summary>
/// <param name="p_texto" type="System.String">
/// Dalrazo.Api:
/// El valor de API
/// </param>
/// <returns type="T">
/// Dalrazo.Api:
/// El valor del enum
/// </returns>
/// <exception cref="ParametrosIncorrectosException">Si ningún valor del enum tiene ese valor de API</exception>
public static T DeValorApi<T>(this string p_texto) where T : struct, Enum
{
foreach (FieldInfo v_campo in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static))
{
#pragma warning disable CS0618
string v_valorApi = v_campo.GetCustomAttribute<EnumMemberAttribute>()?.Value ?? v_campo.GetCustomAttribute<ValorApiAttribute>()?.Valor ?? v_campo.Name;
#pragma warning restore CS0618
if (string.Equals(v_valorApi, p_texto, StringComparison.OrdinalIgnoreCase))
{
return (T)v_campo.GetValue(null);
}
}
throw new ParametrosIncorrectosException($"'{p_texto}' no es un valor de {typeof(T).Name}.");
}
#endregion
}
}
