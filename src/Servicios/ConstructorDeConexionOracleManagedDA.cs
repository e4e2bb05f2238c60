/*
 * Creates an unopened Oracle managed-driver connection whose session date format is set to
 * day/month/year each time it opens. ProveedorDeConexion selects it by its Controlador attribute
 * and opens it.
 */
#nullable enable

using Oracle.ManagedDataAccess.Client;
using Dalrazo.ComunesApi.Atributos;
using System.Data;
using System.Diagnostics;

namespace Dalrazo.ComunesApi.Servicios
{
    [Controlador(ControladorAttribute.OraManagedDA)]
    public class ConstructorDeConexionOracleManagedDA : IConstructorDeConexion
    {
        public IDbConnection CreaConexion(string p_cadenaConexion)
        {
            Trace.WriteLine("Conectando a la base de datos");

            OracleConnection v_resultado = new OracleConnection(p_cadenaConexion);

            // Runs on every open of this connection, so string-to-date conversions in the session
            // read and write "DD/MM/YYYY".
            v_resultado.ConnectionOpen +=
                (p_argumentos) =>
                {
                    OracleGlobalization v_globalizacion = p_argumentos.Connection.GetSessionInfo();
                    v_globalizacion.DateFormat = "DD/MM/YYYY";
                    p_argumentos.Connection.SetSessionInfo(v_globalizacion);
                }
            ;

            return v_resultado;
        }
    }
}
