/*
 * Creates database connections from a connection string, with an extension that ends the whole
 * process when creation fails.
 */
#nullable enable

using Dalrazo.ComunesApi.Modelos;
using System;
using System.Data;
using System.Diagnostics;

namespace Dalrazo.ComunesApi.Servicios
{
    public static class IConstructorDeConexionExtensiones
    {
        public static IDbConnection CreaConexionOSalir(this IConstructorDeConexion p_constructorDeConexion, string p_cadenaConexion)
        {
            try
            {
                return p_constructorDeConexion.CreaConexion(p_cadenaConexion);
            }
            catch (Exception)
            {
                // Any exception from CreaConexion terminates the process with exit code 2, so the
                // return below is never reached.
                Trace.WriteLine("Imposible conectar con la base de datos.");
                Environment.Exit(2);
                return null;
            }
        }
    }

    public interface IConstructorDeConexion
    {
        IDbConnection CreaConexion(string p_cadenaConexion);
    }
}
