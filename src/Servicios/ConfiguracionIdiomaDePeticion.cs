/*
 * Registers IdiomaDePeticion as a scoped service. Its factory captures
 * CultureInfo.CurrentUICulture the first time it is resolved in a scope, so each request scope
 * keeps the UI culture current at that moment.
 */
using System.Globalization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Dalrazo.ComunesApi.Modelos;

namespace Dalrazo.ComunesApi.Servicios
{
    public static class ConfiguracionIdiomaDePeticion
    {
        // Espeta que se puede obtener el CurrentUICulture en modulos SERVICIOS
        public static void IncluyeIdiomaDePeticion(this IServiceCollection p_servicios)
        {
            p_servicios.AddScoped<IdiomaDePeticion>((p_proveedorDeServicios) =>
            {
                return new IdiomaDePeticion(CultureInfo.CurrentUICulture);
            });
        }
    }
}
