using System;
using System.Data;

namespace Dalrazo.ComunesApi.Servicios
{
    /// <summary>Dalrazo.Api: Unidad de trabajo: una transacción que se empieza, y se valida o se descarta</summary>
    public interface IUnidadDeTrabajo
    {
        /// <summary>Dalrazo.Api: La transacción en curso, o null si no hay ninguna</summary>
        IDbTransaction Transaccion { get; }

        [Obsolete("Inyectar el repositorio en la constructora de la clase invocante")]
        TRepositorio DameRepositorio<TRepositorio>();

        /// <summary>Dalrazo.Api: Confirma la transacción en curso</summary>
        void Valida();

        /// <summary>Dalrazo.Api: Deshace la transacción en curso</summary>
        void Descarta();

        /// <summary>Dalrazo.Api: Empieza una transacción</summary>
        void Empieza();
    }

    public static class IUnidadDeTrabajoExtensiones
    {
        /// <summary>
        /// Runs the function in a transaction: it commits only if the function returns, and rolls
        /// back and rethrows the original exception if it throws. Valida is outside the try, so a
        /// failing commit is not followed by Descarta.
        /// </summary>
        public static T Ejecuta<T>(this IUnidadDeTrabajo p_unidadDeTrabajo, Func<T> p_funcion)
        {
            p_unidadDeTrabajo.Empieza();

            T v_retorno;
            try
            {
                v_retorno = p_funcion();
            }
            catch
            {
                p_unidadDeTrabajo.Descarta();
                throw;
            }

            p_unidadDeTrabajo.Valida();

            return v_retorno;
        }

        /// <summary>
        /// Same as above, for functions with no result.
        /// </summary>
        public static void Ejecuta(this IUnidadDeTrabajo p_unidadDeTrabajo, Action p_funcion)
        {
            p_unidadDeTrabajo.Empieza();

            try
            {
                p_funcion();
            }
            catch
            {
                p_unidadDeTrabajo.Descarta();
                throw;
            }

            p_unidadDeTrabajo.Valida();
        }
    }
}
