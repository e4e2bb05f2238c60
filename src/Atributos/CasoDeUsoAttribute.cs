using System;

using Microsoft.Extensions.DependencyInjection;

namespace Dalrazo.ComunesApi.Atributos {
/// <summary>Dalrazo.Api: Atributo de Caso de uso</summary>
 public class CasoDeUsoAttribute: ServicioAttribute  { 

#region Métodos públicos
/// <summary>Dalrazo.Api: Construye un atributo de Caso de Uso Para una interfaz con un determinado ámbito</summary>
/// <param name="p_para" type="System.Type">
/// Dalrazo.Api:
/// Tipo de caso de uso
/// </param>
/// <param name="p_ambito" type="Microsoft.Extensions.DependencyInjection.ServiceLifetime">
/// Dalrazo.Api:
/// Ámbito
/// </param>
public  CasoDeUsoAttribute (Type p_para ,ServiceLifetime p_ambito =ServiceLifetime .Scoped ):base (p_para ,p_ambito ){ }
#endregion
}
}
