using System;

namespace Dalrazo.ComunesApi.Atributos {
/// <summary>Dalrazo.Api: Parámetro limitado en el número máximo de elementos que recibe</summary>
[AttributeUsage(AttributeTargets.Parameter)]
 public class ElementosLimitadosAttribute:Attribute  { 
}
}
