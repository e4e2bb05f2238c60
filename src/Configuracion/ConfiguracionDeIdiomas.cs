/*
 * Sets up localization: ConfiguraIdioma registers localizers that read resources from the Recursos
 * folder, and UsaIdiomas adds request localization that accepts only the given cultures.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace Dalrazo.ComunesApi.Configuracion
{
    public static class ConfiguracionDeIdiomas
    {
        public static void ConfiguraIdioma(this IServiceCollection p_servicios)
        {
            p_servicios.AddLocalization(p_opciones =>
            {
                p_opciones.ResourcesPath = "Recursos";
            });
        }

        public static void UsaIdiomas(this IApplicationBuilder p_aplicacion, string[] p_culturas)
        {
            // The first culture is the default, so p_culturas needs at least one entry; with
            // {"es-MX", "en-US"} a request asking for neither falls back to es-MX.
            RequestLocalizationOptions v_configuracionLocalization = new RequestLocalizationOptions
            {
                // Publica el idioma usado, a travez de la cabecera de respuesta HTTP Content-Language.
                ApplyCurrentCultureToResponseHeaders = true,
            }.SetDefaultCulture(p_culturas[0]).AddSupportedCultures(p_culturas).AddSupportedUICultures(p_culturas);

            p_aplicacion.UseRequestLocalization(v_configuracionLocalization);
        }
    }
}
