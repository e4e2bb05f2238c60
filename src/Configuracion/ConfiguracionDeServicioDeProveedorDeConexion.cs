/*
 * Registers a connection provider together with its credential, connection string and connection
 * builders, and exposes an opened IDbConnection per scope. OpcionesProveedorConexion is a fluent
 * options object: each Usa method records one dependency for IncluyeServicio, and TieneCicloDeVida
 * sets the default lifetime for the provider and for every dependency that has no lifetime of its
 * own.
 */
using Microsoft.Extensions.DependencyInjection;
using Dalrazo.ComunesApi.Modelos;
using Dalrazo.ComunesApi.Servicios;
using System;
using System.Data;

namespace Dalrazo.ComunesApi.Configuracion
{
    public static class ConfiguracionProveedorDeConexion
    {
        public static IServiceCollection IncluyeProveedorDeConexion<TServicio>(this IServiceCollection p_servicios, Action<OpcionesProveedorConexion> p_opciones)
            where TServicio : class, IProveedorDeConexion
        {
            p_servicios.IncluyeServicio<IProveedorDeConexion, TServicio, OpcionesProveedorConexion>(opciones =>
            {
                // The singleton default is set before the caller's action runs, so a caller's own
                // TieneCicloDeVida call overrides it.
                opciones.TieneCicloDeVida(ServiceLifetime.Singleton);
                p_opciones(opciones);
            });

            // Each scope asks the provider for an opened connection; because a factory creates it
            // under a scoped registration, the container disposes it when the scope ends.
            p_servicios.AddScoped<IDbConnection>(s => s.GetRequiredService<IProveedorDeConexion>().DameConexionAbierta() );
            return p_servicios;
        }
    }

    public sealed class OpcionesProveedorConexion : OpcionesDeServicio
    {
        public OpcionesProveedorConexion TieneCicloDeVida(ServiceLifetime p_cicloDeVida)
        {
            this.CicloDeVida = p_cicloDeVida;
            return this;
        }

        /// <summary>
        /// Registers TService as itself and as IProveedorDeCredencialesBD&lt;TCredenciales&gt;,
        /// with the given lifetime or, when none is given, the options' default.
        /// </summary>
        public OpcionesProveedorConexion UsaCredenciales<TService, TCredenciales>(ServiceLifetime? p_serviceLifetime = default)
            where TService : class, IProveedorDeCredencialesBD<TCredenciales> where TCredenciales : ICredencialesBD
        {
            this.Usa<IProveedorDeCredencialesBD<TCredenciales>, TService>(p_serviceLifetime);
            return this;
        }

        /// <summary>
        /// Same as above, but TService is built by p_proveedor instead of its constructor.
        /// </summary>
        public OpcionesProveedorConexion UsaCredenciales<TService, TCredenciales>(Func<IServiceProvider, TService> p_proveedor, ServiceLifetime? p_serviceLifetime = default)
            where TService : class, IProveedorDeCredencialesBD<TCredenciales> where TCredenciales : ICredencialesBD
        {
            this.Usa<IProveedorDeCredencialesBD<TCredenciales>, TService>(p_proveedor, p_serviceLifetime);
            return this;
        }

        /// <summary>
        /// Registers TService as itself and as IConstructorDeCadenaConexion.
        /// </summary>
        public OpcionesProveedorConexion UsaCadenaConexion<TService>(ServiceLifetime? p_serviceLifetime = default)
            where TService : class, IConstructorDeCadenaConexion
        {
            this.Usa<IConstructorDeCadenaConexion, TService>(p_serviceLifetime);
            return this;
        }

        public OpcionesProveedorConexion UsaCadenaConexion<TService>(Func<IServiceProvider, TService> p_proveedor, ServiceLifetime? p_serviceLifetime = default)
            where TService : class, IConstructorDeCadenaConexion
        {
            this.Usa<IConstructorDeCadenaConexion, TService>(p_proveedor, p_serviceLifetime);
            return this;
        }

        /// <summary>
        /// Registers TService as itself and as IConstructorDeConexion.
        /// </summary>
        public OpcionesProveedorConexion UsaConexion<TService>(ServiceLifetime? p_serviceLifetime = default)
            where TService : class, IConstructorDeConexion
        {
            this.Usa<IConstructorDeConexion, TService>(p_serviceLifetime);
            return this;
        }

        public OpcionesProveedorConexion UsaConexion<TService>(Func<IServiceProvider, TService> p_proveedor, ServiceLifetime? p_serviceLifetime = default)
            where TService : class, IConstructorDeConexion
        {
            this.Usa<IConstructorDeConexion, TService>(p_proveedor, p_serviceLifetime);
            return this;
        }
    }
}
