/*
 * Opens connections for impersonation credentials and, once a connection is open, checks the
 * impersonated user's password against the database before handing it out. The check runs only
 * when both the impersonated user and password are present. A DalrazoException from the check
 * becomes UnauthorizedAccessException, and ProveedorDeConexion then disposes the connection.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Dalrazo.Bd.Llamadas;
using Dalrazo.Bd.Llamadas.Utilidades;
using Dalrazo.Bd.Paquetes;
using Dalrazo.ComunesApi.Configuracion;
using Dalrazo.ComunesApi.Modelos;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace Dalrazo.ComunesApi.Servicios
{
    public class ProveedorDeConexionDeValidacionDiferida
    : ProveedorDeConexion<ICredencialesBDSuplantadas>
    {
        public ProveedorDeConexionDeValidacionDiferida
        (
            IHttpContextAccessor p_accesorAlContextoHttp,
            IProveedorDeCredencialesBD<ICredencialesBDSuplantadas> p_constructorDeCredenciales,
            IEnumerable<IConstructorDeCadenaConexion> p_constructoresDeCadenaConexion,
            IEnumerable<IConstructorDeConexion> p_constructoresDeConexion,
            IOptions<OpcionesDeBd> p_opcionesDeConexionBd
        )
        : base(p_accesorAlContextoHttp, p_constructorDeCredenciales, p_constructoresDeCadenaConexion, p_constructoresDeConexion, p_opcionesDeConexionBd)
        { }

        protected override void DespuesDeAbrirConexion(IDbConnection p_conexion, ICredencialesBDSuplantadas p_credenciales)
        {
            base.DespuesDeAbrirConexion(p_conexion, p_credenciales);

            Trace.WriteLine("Realizando validación diferida");
            // Credentials without an impersonated account skip validation;
            // ProveedorDeCredencialesBDSuplantadas produces these when no impersonator is
            // configured for the database.
            if (!string.IsNullOrEmpty(p_credenciales.UsuarioSuplantado) && !string.IsNullOrEmpty(p_credenciales.PasswordSuplantado))
            {
                try
                {
                    LlamadaABd.Ejecuta(p_conexion, (p_transaccion) => Usrnom_pkg.USRNOM_COD_PASS_CORRECTO(p_transaccion, p_credenciales.UsuarioSuplantado, p_credenciales.PasswordSuplantado));
                }
                catch (DalrazoException e)
                {
                    // Splits a message such as "ERR-20001: Clave incorrecta" into code "ERR-20001"
                    // and text "Clave incorrecta". The exception then reads "Clave incorrecta
                    // (ERR-20001, ana en svc@BD1)".
                    var v_coincidencia = Regex.Match(e.Message, @"(\w*-\d*):\s(.*)");
                    if (v_coincidencia.Success)
                        throw new UnauthorizedAccessException(v_coincidencia.Groups[2].Value + " (" + v_coincidencia.Groups[1].Value + ", " + p_credenciales.UsuarioSuplantado + " en " + p_credenciales.Usuario + "@" + p_credenciales.BaseDeDatos + ")");

                    // Messages without a code keep their full text. Exceptions of other types pass
                    // through unchanged.
                    throw new UnauthorizedAccessException(e.Message + "; (" + p_credenciales.UsuarioSuplantado + " en " + p_credenciales.Usuario + "@" + p_credenciales.BaseDeDatos + ")");
                }
            }
        }
    }
}
