using System;
using System.Collections.Generic;
using System.Composition.Convention;
using System.Composition.Hosting;
using System.Linq;
using System.Reflection;

using Microsoft.Extensions.DependencyInjection;

using Dalrazo.ComunesApi.Modelos;

namespace Dalrazo.ComunesApi.Configuracion {
/// <summary>Dalrazo.Api: Configuración del contenedor de módulos del API</summary>
public static class ConfiguraciónDeContenedorDeModulos{ 

#region Métodos de extensión para ServiceCollection
/// <summary>Dalrazo.Api: Registra como singleton el contenedor de composición con los módulos de los ensamblados cargados</summary>
/// <param name="p_servicios" type="Microsoft.Extensions.DependencyInjection.IServiceCollection">
/// Dalrazo.Api:
/// El servicio de inyección de dependencias del servicio Web
/// </param>
/// <returns type="Microsoft.Extensions.DependencyInjection.IServiceCollection">
/// Dalrazo.Api:
/// El mismo servicio de inyección de dependencias
/// </returns>
public static IServiceCollection IncluyeContenedorDeModulos(this IServiceCollection p_servicios)
{
// Concrete types deriving from IModulo are exported under the IModulo contract, so consumers ask
// the container for IModulo, never for the concrete type.
var v_convenciones = new ConventionBuilder();
v_convenciones.ForTypesDerivedFrom<IModulo>().Export<IModulo>();
// ToArray runs the lazy scan once, here at startup. Only assemblies already loaded into the
// AppDomain are seen.
var v_ensamblados = BuscaEnsambladosConAlgun<IModulo>().ToArray();
var v_configuracion = new ContainerConfiguration().WithAssemblies(v_ensamblados, v_convenciones);
var v_contenedor = v_configuracion.CreateContainer();
p_servicios.AddSingleton(v_contenedor);
return p_servicios;
}
#endregion

#region Métodos privados
/// <summary>Dalrazo.Api: Busca los ensamblados cargados que exportan algún tipo que implemente o derive de T</summary>
private static IEnumerable<Assembly> BuscaEnsambladosConAlgun<T>()
{
foreach (var v_ensamblado in AppDomain.CurrentDomain.GetAssemblies())
{
// Dynamic assemblies cannot list exported types, so they are skipped.
if (v_ensamblado.IsDynamic)
{
continue;
}
Type[] v_tiposExportados;
try
{
v_tiposExportados = v_ensamblado.GetExportedTypes();
}
catch (ReflectionTypeLoadException v_ex)
{
// Types that failed to load come back as null entries. IsAssignableFrom(null) is false, so they
// just don't count.
v_tiposExportados = v_ex.Types;
}
catch (FileNotFoundException)
{
v_tiposExportados = null;
}
if (v_tiposExportados != null)
{
// T itself is excluded, so the assembly that only declares IModulo is not picked.
var v_tieneAlgunT = v_tiposExportados.Any(p_tipo => typeof(T) != p_tipo && typeof(T).IsAssignableFrom(p_tipo));
if (v_tieneAlgunT)
{
yield return v_ensamblado;
}
}
}
}
#endregion
}
}
