/*
 * Extension that adds MiddlewareEstandarOAMedida to the request pipeline at the point where it is
 * called.
 */
using Microsoft.AspNetCore.Builder;
using Dalrazo.ComunesApi.Middlewares;

namespace Dalrazo.ComunesApi.Configuracion
{
    public static class ConfiguracionDeMiddlewareEstandarOAMedida
    {
        public static void ConfiguraMiddlewareEstandarOAMedida(this IApplicationBuilder p_aplicacion)
        {
            p_aplicacion.UseMiddleware<MiddlewareEstandarOAMedida>();
        }
    }
}
