/*
 * Turns database credentials into an Oracle managed-driver connection string. At construction it
 * registers every allowed database configured for this driver as a named data source, so a
 * BaseDeDatos equal to that configuration key resolves to the entry's OrigenDeDatos.
 * ProveedorDeConexion picks this class through its Controlador attribute.
 */
#nullable enable

using Microsoft.Extensions.Options;
using Oracle.ManagedDataAccess.Client;
using Dalrazo.ComunesApi.Atributos;
using Dalrazo.ComunesApi.Configuracion;
using Dalrazo.ComunesApi.Modelos;
using System;
using System.Diagnostics;
using System.Linq;

namespace Dalrazo.ComunesApi.Servicios
{
    [Controlador(ControladorAttribute.OraManagedDA)]
    public class ConstructorDeCadenaConexionOracleManagedDA : IConstructorDeCadenaConexion
    {
        readonly OpcionesDeBd opcionesDeConexionBd;

        public ConstructorDeCadenaConexionOracleManagedDA(IOptions<OpcionesDeBd> p_opcionesDeConexionBd)
        {
            opcionesDeConexionBd = p_opcionesDeConexionBd.Value;

            OracleConfiguration.AddOracleTypesDeserialization();

            // Only entries whose Controlador matches this driver, ignoring case, are registered.
            // OracleConfiguration is static, so these aliases apply to the whole process.
            foreach (var b in opcionesDeConexionBd.Permitidas.Where(b => b.Value.Controlador.Equals(ControladorAttribute.OraManagedDA, StringComparison.OrdinalIgnoreCase)))
            {
                string v_etiqueta = b.Key;

                string v_cadena = b.Value.OrigenDeDatos;

                OracleConfiguration.OracleDataSources.Add(v_etiqueta, v_cadena);
            }
        }

        public string? CreaCadenaConexion(ICredencialesBD p_credenciales)
        {
            // A null or empty database is traced and gives null instead of a string.
            if (string.IsNullOrEmpty(p_credenciales.BaseDeDatos))
            {
                Trace.WriteLine("No se indicó base de datos");
                return null;
            }

            // DataSource can be one of the aliases registered in the constructor; the builder
            // formats and quotes the three values.
            OracleConnectionStringBuilder v_cadenaConexion = new OracleConnectionStringBuilder();
            v_cadenaConexion.UserID = p_credenciales.Usuario;
            v_cadenaConexion.Password = p_credenciales.Password;
            v_cadenaConexion.DataSource = p_credenciales.BaseDeDatos;

            return v_cadenaConexion.ConnectionString;
        }
    }
}
