using System.Globalization;

namespace Dalrazo.ComunesApi.Modelos
{
    /// <summary>Dalrazo.Api: Idioma en el que se atiende la petición actual</summary>
    public class IdiomaDePeticion
    {
        /// <summary>Dalrazo.Api: La cultura de la petición</summary>
        public CultureInfo Cultura { get; }

        /// <summary>Dalrazo.Api: Construye el idioma de la petición a partir de su cultura</summary>
        /// <param name="p_cultura">La cultura de la petición</param>
        public IdiomaDePeticion(CultureInfo p_cultura)
        {
            Cultura = p_cultura;
        }
    }
}
