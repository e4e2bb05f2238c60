/*
 * Builds a connection string from credentials; null means none could be built.
 */
#nullable enable

using Dalrazo.ComunesApi.Modelos;

namespace Dalrazo.ComunesApi.Servicios
{
    public interface IConstructorDeCadenaConexion
    {
        string? CreaCadenaConexion(ICredencialesBD p_credenciales);
    }
}
