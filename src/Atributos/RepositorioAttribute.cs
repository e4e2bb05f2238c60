using System;

using Microsoft.Extensions.DependencyInjection;

namespace Dalrazo.ComunesApi.Atributos {
/// <summary>Dalrazo.Api: Atributo de Repositorio</summary>
 public class RepositorioAttribute: ServicioAttribute  { 

#region Métodos públicos
/// <summary>Dalrazo.Api: Construye un atributo de repositorio para en una clase</summary>
/// <param name="p_para" type="System.Type">
/// Dalrazo.Api:
/// Tipo de Repositorio
/// </param>
/// <param name="p_ambito" type="Microsoft.Extensions.DependencyInjection.ServiceLifetime">
/// Dalrazo.Api:
/// Ámbito
/// </param>
public  RepositorioAttribute (Type p_para ,ServiceLifetime p_ambito =ServiceLifetime .Scoped ):base (p_para ,p_ambito ){ }
#endregion
}
}
