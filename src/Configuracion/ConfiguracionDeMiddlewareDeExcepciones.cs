/*
 * Extension that adds MiddlewareDeExcepciones to the pipeline; where it is called decides which
 * later middleware it wraps.
 */
using Microsoft.AspNetCore.Builder;
using Dalrazo.ComunesApi.Middlewares;

namespace Dalrazo.ComunesApi.Configuracion
{
    public static class ConfiguracionDeMiddlewareDeExcepciones
    {
        public static void ConfiguraMiddlewareDeExcepciones(this IApplicationBuilder p_aplicacion)
        {
            p_aplicacion.UseMiddleware<MiddlewareDeExcepciones>();
        }
    }
}
