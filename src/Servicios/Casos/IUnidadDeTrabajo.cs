using System;

namespace Dalrazo.ComunesApi.Servicios
{
    public static class IUnidadDeTrabajoExtensiones
    {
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
