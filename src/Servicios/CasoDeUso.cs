/*
 * Base for use cases that run a callback inside a transaction. The transaction is started, the
 * callback runs, the transaction is committed on success, and on any exception it is rolled back
 * and the exception rethrown. The IUnidadDeTrabajo constructor stores the unit, and Ejecuta
 * delegates to the IUnidadDeTrabajo extensions. The obsolete IServiceProvider constructor instead
 * resolves a fresh unit on every EjecutaEnUnidadDeTrabajo call and passes it to the callback.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

namespace Dalrazo.ComunesApi.Servicios
{
    public class CasoDeUso
    {
        /// <summary>
        /// Set only by the obsolete constructor and read only by the two EjecutaEnUnidadDeTrabajo
        /// overloads.
        /// </summary>
        readonly IServiceProvider proveedorDeServicios;

        /// <summary>
        /// Set only by the IUnidadDeTrabajo constructor and used by both Ejecuta overloads.
        /// </summary>
        readonly IUnidadDeTrabajo? unidadDeTrabajo;

        public CasoDeUso()
        { }

        [Obsolete("Utilizar el constructor con el parámetro de tipo IUnidadDeTrabajo en su lugar")]
        public CasoDeUso(IServiceProvider p_proveedorDeServicios)
        {
            proveedorDeServicios = p_proveedorDeServicios;
        }

        public CasoDeUso(IUnidadDeTrabajo p_unidadDeTrabajo)
        => unidadDeTrabajo = p_unidadDeTrabajo;

        public T Ejecuta<T>(Func<T> p_funcion)
        => unidadDeTrabajo.Ejecuta(p_funcion);

        public void Ejecuta(Action p_funcion)
        => unidadDeTrabajo.Ejecuta(p_funcion);

        [Obsolete("Usar EjecutaEnUnidadDeTrabajo<T>(Func<T> p_funcion) en su lugar, habiendo usado la constructora base con el parámetro de tipo IUnidadDeTrabajo")]
        public T EjecutaEnUnidadDeTrabajo<T>(Func<IUnidadDeTrabajo, T> p_funcion)
        {
            // GetRequiredService throws InvalidOperationException when no IUnidadDeTrabajo is
            // registered.
            IUnidadDeTrabajo v_unidadDeTrabajo = proveedorDeServicios.GetRequiredService<IUnidadDeTrabajo>();

            v_unidadDeTrabajo.Empieza();
            T v_retorno;
            try
            {
                v_retorno = p_funcion(v_unidadDeTrabajo);
            }
            catch
            {
                v_unidadDeTrabajo.Descarta();
                throw;
            }

            // Reached only when the callback returned normally, so the commit happens before the
            // value is returned.
            v_unidadDeTrabajo.Valida();

            return v_retorno;
        }

        [Obsolete("Usar EjecutaEnUnidadDeTrabajo<T>(Action p_funcion) en su lugar, habiendo usado la constructora base con el parámetro de tipo IUnidadDeTrabajo")]
        public void EjecutaEnUnidadDeTrabajo(Action<IUnidadDeTrabajo> p_funcion)
        {
            IUnidadDeTrabajo v_unidadDeTrabajo = proveedorDeServicios.GetRequiredService<IUnidadDeTrabajo>();

            v_unidadDeTrabajo.Empieza();

            try
            {
                p_funcion(v_unidadDeTrabajo);
            }
            catch
            {
                v_unidadDeTrabajo.Descarta();
                throw;
            }

            v_unidadDeTrabajo.Valida();
        }
    }
}
