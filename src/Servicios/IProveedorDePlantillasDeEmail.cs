/*
 * Returns an email subject and HTML body filled from named values. A default overload takes an
 * object's public properties as those values.
 */
#nullable enable

using System.Collections.Generic;
using System.Linq;

namespace Dalrazo.ComunesApi.Servicios
{
    public interface IProveedorDePlantillasDeEmail
    {
        (string Asunto, string Html) DamePlantillas(IEnumerable<(string Clave, object Valor)> p_valores);

        public (string Asunto, string Html) DamePlantillas(object p_valores)
        {
            // new { Nombre = "Ana", Total = 3 } becomes ("Nombre", "Ana") and ("Total", 3). The
            // query is lazy, so property values are read only when the implementation enumerates
            // them.
            IEnumerable<(string Clave, object Valor)> v_valores =
                p_valores
                .GetType()
                .GetProperties()
                .Select(p_propiedad => (p_propiedad.Name, p_propiedad.GetValue(p_valores)));

            return DamePlantillas(v_valores);
        }
    }
}
