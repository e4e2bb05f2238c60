/*
 * Wraps another credentials provider to add impersonation. When the base credentials' database has
 * an entry in Suplantadores, the connection uses that entry's connection string. The original user
 * and password are kept as the impersonated account, which ProveedorDeConexionDeValidacionDiferida
 * then validates.
 */
#nullable enable

using Microsoft.Extensions.Options;
using Dalrazo.ComunesApi.Configuracion;
using Dalrazo.ComunesApi.Modelos;
using System;

namespace Dalrazo.ComunesApi.Servicios
{
    public class ProveedorDeCredencialesBDSuplantadas
    : IProveedorDeCredencialesBD<ICredencialesBDSuplantadas>
    {
        readonly OpcionesDeCredencialesBDSuplantadas opcionesDeCredenciales;
        readonly IProveedorDeCredencialesBD<ICredencialesBD> proveedorBase;

        public ProveedorDeCredencialesBDSuplantadas
        (
            IProveedorDeCredencialesBD<ICredencialesBD> p_proveedorBase,
            IOptions<OpcionesDeCredencialesBDSuplantadas> p_opcionesDeCredenciales
        )
        {
            opcionesDeCredenciales = p_opcionesDeCredenciales.Value;
            proveedorBase = p_proveedorBase;
        }

        public ICredencialesBDSuplantadas? DameCredencialesBD()
        {
            ICredencialesBD v_credencialesBase = proveedorBase.DameCredencialesBD();
            // A null from the base provider is passed on as null.
            if (v_credencialesBase == null)
                return null;

            string v_usuario = v_credencialesBase.Usuario;
            string v_password = v_credencialesBase.Password;
            string v_bd = v_credencialesBase.BaseDeDatos;

            string? v_usuarioSuplantado, v_passwordSuplantado;
            // Suppose the base gives ana/pw@BD1 and the impersonator string for BD1 yields user
            // svc, password x and database BD2. The result is then Usuario svc, Password x,
            // BaseDeDatos BD2, UsuarioSuplantado ana and PasswordSuplantado pw.
            if (opcionesDeCredenciales.Suplantadores.TryGetValue(v_bd, out string v_cadenaSuplantadora))
            {
                v_usuarioSuplantado = v_usuario;
                v_passwordSuplantado = v_password;

                UtilidadesDeConexionOracle.TrataCadenaDeConexion(v_cadenaSuplantadora, out v_usuario, out v_password, out v_bd);
                if (string.IsNullOrEmpty(v_bd))
                    throw new UnauthorizedAccessException("Conexión incorrecta.");
            }
            else
            {
                // With no impersonator, the base credentials pass through and the impersonated
                // fields stay null, so deferred validation is skipped.
                v_passwordSuplantado = v_usuarioSuplantado = null;
            }

            ICredencialesBDSuplantadas v_credenciales =
                new CredencialesBDSuplantadas
                {
                    BaseDeDatos = v_bd,
                    Usuario = v_usuario,
                    Password = v_password,
                    UsuarioSuplantado = v_usuarioSuplantado,
                    PasswordSuplantado = v_passwordSuplantado,
                }
            ;

            return v_credenciales;
        }
    }
}
