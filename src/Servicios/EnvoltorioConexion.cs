/*
 * Ties a database connection to the HTTP request that uses it. Disposing the wrapper traces the
 * request path and query, then disposes the connection, which the wrapper owns.
 */
using System.Data;
using System;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using System.Diagnostics;

namespace Dalrazo.ComunesApi.Servicios
{
    public class EnvoltorioConexion : IDisposable
    {
        readonly IDbConnection conexion;
        readonly HttpContext contexto;

        public EnvoltorioConexion(IDbConnection p_conexion, HttpContext p_contexto)
        {
            conexion = p_conexion;

            contexto = p_contexto;
        }

        public void Dispose()
        {
            Trace.WriteLine(contexto.Request.GetEncodedPathAndQuery() + ": liberando conexión");
            conexion.Dispose();
        }
    }
}
