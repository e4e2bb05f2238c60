using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.Mvc.Versioning;
using Microsoft.AspNetCore.Mvc.ApiExplorer;

namespace Dalrazo.ComunesApi.Configuracion {
/// <summary>Dalrazo.Api: Configuraciones de versionado para el API</summary>
 public static class ConfiguracionDeVersionado{ 

#region Métodos de extensión para ServiceCollection
/// <summary>Dalrazo.Api: Establece la configuración de versionado de la API dentro del contenedor de recursos de la aplicación</summary>
/// <param name="p_servicios" type="Microsoft.Extensions.DependencyInjection.IServiceCollection">
/// Dalrazo.Api:
/// El servicio de inyección de dependencias del servicio Web
/// </param>
public static void IncluyeVersionadoDelApi(this IServiceCollection p_servicios)
=> p_servicios.AddApiVersioning(p_configuracion =>
{
p_configuracion.DefaultApiVersion = ApiVersion.Default ;
// Requests without a version header are served as ApiVersion.Default.
p_configuracion.AssumeDefaultVersionWhenUnspecified = true ;
// Supported versions are listed in response headers.
p_configuracion.ReportApiVersions = true ;
// The version is read only from the x-version header. Explorer group names get a literal v prefix.
p_configuracion.ApiVersionReader = new HeaderApiVersionReader("x-version");})
.AddVersionedApiExplorer(p_opciones => p_opciones.GroupNameFormat = "'v'VVV");
#endregion
}
}
