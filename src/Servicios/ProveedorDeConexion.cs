/*
 * Opens a database connection for the current credentials. Credentials come from an
 * IProveedorDeCredencialesBD, and their BaseDeDatos must be a key of the allowed-databases
 * configuration, whose entry names a driver. The string builder and connection builder carrying a
 * matching Controlador attribute then build the connection, and this class opens it. Any failure
 * after creation disposes the connection before rethrowing. Subclasses can run extra checks on the
 * open connection through DespuesDeAbrirConexion, and exceptions from that hook also dispose it.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.Extensions.Options;
using Dalrazo.ComunesApi.Configuracion;
using Dalrazo.ComunesApi.Modelos;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;

namespace Dalrazo.ComunesApi.Servicios
{
    public class ProveedorDeConexion<TCredenciales> : IProveedorDeConexion
    where TCredenciales : ICredencialesBD
    {
        readonly OpcionesDeBd opcionesDeConexionBd;
        readonly IHttpContextAccessor accesorAlContextoHttp;
        readonly IProveedorDeCredencialesBD<TCredenciales> constructorDeCredenciales;
        readonly IEnumerable<IConstructorDeCadenaConexion> constructoresDeCadenaConexion;
        readonly IEnumerable<IConstructorDeConexion> constructoresDeConexion;

        public ProveedorDeConexion
        (
            IHttpContextAccessor p_accesorAlContextoHttp,
            IProveedorDeCredencialesBD<TCredenciales> p_constructorDeCredenciales,
            IEnumerable<IConstructorDeCadenaConexion> p_constructoresDeCadenaConexion,
            IEnumerable<IConstructorDeConexion> p_constructoresDeConexion,
            IOptions<OpcionesDeBd> p_opcionesDeConexionBd
        )
        {
            opcionesDeConexionBd = p_opcionesDeConexionBd.Value;
            accesorAlContextoHttp = p_accesorAlContextoHttp;
            constructorDeCredenciales = p_constructorDeCredenciales;
            constructoresDeCadenaConexion = p_constructoresDeCadenaConexion;
            constructoresDeConexion = p_constructoresDeConexion;
        }

        public IDbConnection DameConexionAbierta()
        {
            // A null from the credentials provider yields a null connection rather than an
            // exception.
            TCredenciales v_credenciales = constructorDeCredenciales.DameCredencialesBD();

            if (v_credenciales == null)
                return null;

            return DameConexionAbierta(v_credenciales);
        }

        /// <summary>
        /// Permitidas is copied on every call into a dictionary keyed ignoring case. A BaseDeDatos
        /// that is not a key there throws UnauthorizedAccessException naming the user and database.
        /// The returned open connection is not kept here, so the caller owns it.
        /// </summary>
        public IDbConnection DameConexionAbierta(ICredencialesBD p_credenciales)
        {
            // eliminar comparación sin caja
            Dictionary<string, OpcionesDeBd.OpcionesDeConexionBd> v_opciones = new Dictionary<string, OpcionesDeBd.OpcionesDeConexionBd>(opcionesDeConexionBd.Permitidas, StringComparer.OrdinalIgnoreCase);

            // proveedor de bd
            if (!v_opciones.TryGetValue(p_credenciales.BaseDeDatos, out OpcionesDeBd.OpcionesDeConexionBd v_opcionesBd))
                throw new UnauthorizedAccessException($"No permitido; conexión denegada ({p_credenciales.Usuario}@{p_credenciales.BaseDeDatos})");

            // The first match wins. If no registered string builder has a ControladorAttribute
            // equal to the entry's Controlador, ignoring case, First throws
            // InvalidOperationException.
            var v_constructorCadenaConexion =
                constructoresDeCadenaConexion
                    .First(
                        c =>
                            c.GetType().GetCustomAttributes(true)
                            .Any(
                                a => a is Atributos.ControladorAttribute v_atributo
                                    &&
                                    v_atributo.Controlador.Equals(v_opcionesBd.Controlador, StringComparison.OrdinalIgnoreCase))
                        );

            string v_cadenaConexion = v_constructorCadenaConexion.CreaCadenaConexion(p_credenciales);

            // Chosen by the same rule, so the connection string and the connection come from the
            // same driver.
            var v_constructorConexion =
                constructoresDeConexion
                    .First(
                        c =>
                            c.GetType().GetCustomAttributes(true)
                            .Any(
                                a => a is Atributos.ControladorAttribute v_atributo
                                    &&
                                    v_atributo.Controlador.Equals(v_opcionesBd.Controlador, StringComparison.OrdinalIgnoreCase))
                        );

            IDbConnection v_resultado = v_constructorConexion.CreaConexion(v_cadenaConexion);

            try
            {
                // A builder returning null is turned into an exception so that it is traced and
                // rethrown like an open failure.
                if (v_resultado == null)
                {
                    Trace.WriteLine($"{accesorAlContextoHttp.HttpContext.Request.GetEncodedPathAndQuery()}: Error: No hay conexión con la base de datos");
                    throw new InvalidOperationException("Sin conexión");
                }

                v_resultado.Open();
            }
            catch (Exception e)
            {
                Trace.WriteLine($"{accesorAlContextoHttp.HttpContext.Request.GetEncodedPathAndQuery()}: [{e.GetType().Name}] {e.Message}");
                // The null-conditional is needed because the null case above also lands in this
                // catch.
                v_resultado?.Dispose();

                throw;
            }

            Trace.WriteLine("Enlazado");

            try
            {
                // The cast throws InvalidCastException when the credentials are not TCredenciales.
                // Like any hook failure, the already open connection is then disposed and the
                // exception rethrown.
                DespuesDeAbrirConexion(v_resultado, (TCredenciales)p_credenciales);
            }
            catch
            {
                v_resultado.Dispose();

                throw;
            }

            return v_resultado;
        }

        /// <summary>
        /// Hook run once on each newly opened connection before it is returned; it does nothing
        /// here.
        /// </summary>
        protected virtual void DespuesDeAbrirConexion(IDbConnection p_conexion, TCredenciales p_credenciales)
        { }
    }

    /// <summary>
    /// Non-generic form for plain credentials. With TCredenciales fixed to ICredencialesBD, the
    /// cast always succeeds and the hook does nothing.
    /// </summary>
    public class ProveedorDeConexion : ProveedorDeConexion<ICredencialesBD>
    {
        public ProveedorDeConexion
        (
            IHttpContextAccessor p_accesorAlContextoHttp,
            IProveedorDeCredencialesBD<ICredencialesBD> p_constructorDeCredenciales,
            IEnumerable<IConstructorDeCadenaConexion> p_constructoresDeCadenaConexion,
            IEnumerable<IConstructorDeConexion> p_constructoresDeConexion,
            IOptions<OpcionesDeBd> p_opcionesDeConexionBd
        )
        : base(p_accesorAlContextoHttp, p_constructorDeCredenciales, p_constructoresDeCadenaConexion, p_constructoresDeConexion, p_opcionesDeConexionBd)
        { }
    }
}
