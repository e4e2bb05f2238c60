/*
 * Base options that collect extra service registrations for IncluyeServicio. Derived options call
 * Usa to record dependencies, each with an optional lifetime, and Descriptores turns those records
 * into ServiceDescriptors when it is read.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrazo.ComunesApi.Configuracion
{
    public class OpcionesDeServicio
    {
        private readonly List<(Type Tipo, Type Implementacion, Func<IServiceProvider, object> ServicioUsado, ServiceLifetime? CicloDeVida)> serviciosUsados = new();
        /// <summary>
        /// Evaluated anew on each read, so a record without its own lifetime takes whatever
        /// CicloDeVida holds at that moment; a dependency added without a lifetime before
        /// TieneCicloDeVida(Singleton) still ends up as a singleton.
        /// </summary>
        public IEnumerable<ServiceDescriptor> Descriptores => serviciosUsados
            .Select(d => d.ServicioUsado is null ? ServiceDescriptor.Describe(d.Tipo, d.Implementacion, d.CicloDeVida ?? CicloDeVida)
            : ServiceDescriptor.Describe(d.Tipo, d.ServicioUsado, d.CicloDeVida ?? CicloDeVida));
        /// <summary>
        /// Scoped unless a derived class changes it.
        /// </summary>
        public ServiceLifetime CicloDeVida { get; protected set; } = ServiceLifetime.Scoped;

        protected void Usa<TServicio, TImplementacion>(Func<IServiceProvider, TImplementacion> p_servicio, ServiceLifetime? p_cicloDeVida = default)
            where TServicio : class
            where TImplementacion : class, TServicio
        {
            // The implementation is recorded as itself; when the service type differs, that type
            // is added as a factory forwarding to the implementation, so both resolve to one
            // registration.
            serviciosUsados.Add((typeof(TImplementacion), typeof(TImplementacion), p_servicio, p_cicloDeVida));
            if (!typeof(TServicio).Equals(typeof(TImplementacion)))
            {
                serviciosUsados.Add((typeof(TServicio), typeof(TImplementacion), (IServiceProvider servicios) => servicios.GetRequiredService<TImplementacion>(), p_cicloDeVida));
            }
        }

        protected void Usa<TServicio, TImplementacion>(ServiceLifetime? p_cicloDeVida = default)
            where TServicio : class
            where TImplementacion : class, TServicio
        {
            // Like the overload above, but the container builds the implementation through its
            // constructor.
            serviciosUsados.Add((typeof(TImplementacion), typeof(TImplementacion), null, p_cicloDeVida));
            if (!typeof(TServicio).Equals(typeof(TImplementacion)))
            {
                serviciosUsados.Add((typeof(TServicio), typeof(TImplementacion), (IServiceProvider servicios) => servicios.GetRequiredService<TImplementacion>(), p_cicloDeVida));
            }
        }
    }
}
