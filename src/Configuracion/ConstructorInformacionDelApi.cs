using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;

using Dalrazo.ComunesApi.Modelos;

namespace Dalrazo.ComunesApi.Configuracion {
/// <summary>Dalrazo.Api: Clase estática para obtener la configuración de MVC</summary>
 public static class ConstructorInformacionDelApi{ 

#region Métodos públicos
/// <summary>Dalrazo.Api: Carga toda la información de la API de tal modo que para la inyección se use la información disponible global</summary>
/// <param name="p_webBuilder" type="Microsoft.AspNetCore.Hosting.IWebHostBuilder">
/// Dalrazo.Api:
/// El constructor de WebHost
/// </param>
/// <param name="p_ensamblado" type="System.Reflection.Assembly">
/// Dalrazo.Api:
/// El ensamblado con los datos del API
/// </param>
/// <returns type="Microsoft.AspNetCore.Hosting.IWebHostBuilder">
/// Dalrazo.Api:
/// El constructor de WebHost
/// </returns>
public static IWebHostBuilder UsaInformacionDeApi(this IWebHostBuilder p_webBuilder, Assembly p_ensamblado)
{
// The resources are read when services are configured, not when this is called.
return p_webBuilder.ConfigureServices(ExtraeInformacionDelApi(p_ensamblado));
}
#endregion

#region Métodos privados
/// <summary>Dalrazo.Api: Genera una acción que se ejecuta durante la inyección de servicios, obteniendo la información del API para la que se construye todo</summary>
/// <param name="p_ensamblado" type="System.Reflection.Assembly">
/// Dalrazo.Api:
/// El ensamblado con los datos del API
/// </param>
/// <returns type="System.Action">
/// Dalrazo.Api:
/// La acción que obtiene la información del API a la hora de la inyección de dependencias
/// </returns>
private static Action<IServiceCollection> ExtraeInformacionDelApi(Assembly p_ensamblado)
{
return p_servicios =>
{
var v_recursos = p_ensamblado.GetManifestResourceNames();
// Takes the first resource whose name ends in Descripcion.md, ignoring case. If several match,
// manifest order decides.
var v_descripcion = v_recursos.Where(p_nombreDeRecurso => p_nombreDeRecurso.EndsWith("Descripcion.md", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
string v_textoDescripcion = null;
// Without that resource, Descripcion stays null.
if (v_descripcion != null)
{
using (var v_flujo = p_ensamblado.GetManifestResourceStream(v_descripcion))
using (var v_lector = new StreamReader(v_flujo, Encoding.UTF8))
{
v_textoDescripcion = v_lector.ReadToEnd();
}
}
var v_informacionDelApi = new InformacionDelApi(){Descripcion = v_textoDescripcion};
// A single instance is registered, shared by every consumer for the application's lifetime.
p_servicios.AddSingleton(v_informacionDelApi);
};
}
#endregion
}
}
