/*
 * Registers a service, its implementation and the services that implementation depends on in one
 * call, driven by an options object that the caller fills in.
 */
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Dalrazo.ComunesApi.Configuracion
{
    public static class ConfiguracionDeServicio
    {
        public static IServiceCollection IncluyeServicio<TServicio, TImplementacion, TOpciones>(this IServiceCollection p_servicios, Action<TOpciones> p_opciones)
            where TServicio : class
            where TImplementacion : class, TServicio
            where TOpciones : OpcionesDeServicio, new()
        {
            // The options are filled before anything is registered, so the lifetime and
            // dependencies chosen in p_opciones apply to every descriptor below.
            TOpciones v_opciones = new TOpciones();
            p_opciones(v_opciones);

            // Servicios que fueron usados a través de las relaciones directas entre servicios.
            foreach (ServiceDescriptor v_servicio in v_opciones.Descriptores)
            {
                p_servicios.Add(v_servicio);
            }

            // Construcción de la implementación del servicio.
            p_servicios.Add(ServiceDescriptor.Describe(typeof(TImplementacion), typeof(TImplementacion), v_opciones.CicloDeVida));

            // Enlace del servicio con la implementación.
            if (!typeof(TServicio).Equals(typeof(TImplementacion)))
            {
                // The service type resolves through the implementation's registration, so both
                // give the same instance within one lifetime; a singleton TImplementacion is the
                // same object whether it is requested by class or by interface.
                p_servicios.Add(ServiceDescriptor.Describe(typeof(TServicio),
                    (IServiceProvider servicios) => servicios.GetRequiredService<TImplementacion>(), v_opciones.CicloDeVida));
            }

            return p_servicios;
        }
    }
}
