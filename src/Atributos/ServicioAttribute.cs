using System;

using Microsoft.Extensions.DependencyInjection;

namespace Dalrazo.ComunesApi.Atributos {
/// <summary>Dalrazo.Api: Atributo de un servicio para la inyección de dependencias</summary>
 [AttributeUsage(AttributeTargets.Class)]
 public class ServicioAttribute:Attribute  { 

#region Propiedades
/// <summary>El tipo del servicio</summary>
public  Type Para {get ; init ;}
/// <summary>El ámbito de instanciación y vida del servicio</summary>
public  ServiceLifetime Ambito {get ; init ;}
#endregion

#region Métodos públicos
/// <summary>Dalrazo.Api: Construye un atributo de un servicio genérico</summary>
/// <param name="p_para" type="System.Type">
/// Dalrazo.Api:
/// Tipo de servicio
/// </param>
/// <param name="p_ambito" type="Microsoft.Extensions.DependencyInjection.ServiceLifetime">
/// Dalrazo.Api:
/// Ámbito
/// </param>
public  ServicioAttribute (Type p_para ,ServiceLifetime p_ambito =ServiceLifetime .Scoped ){ 

// Ambito defaults to Scoped here and in the derived CasoDeUso and Repositorio attributes, so
// omitting it gives one instance per scope.
Para =p_para ;
Ambito =p_ambito ;}
#endregion
}
}
