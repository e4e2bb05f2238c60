/*
 * Reads fixed credentials from the configured Uid, written as user/password@database, regardless
 * of the request.
 */
#nullable enable

using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Dalrazo.ComunesApi.Configuracion;
using Dalrazo.ComunesApi.Modelos;
using System.Text.RegularExpressions;

namespace Dalrazo.ComunesApi.Servicios
{
    public class ProveedorDeCredencialesBDImpersonadas : IProveedorDeCredencialesBD<ICredencialesBD>
    {
        readonly OpcionesDeCredencialesBDImpersonadas opcionesDeCredenciales;

        public ProveedorDeCredencialesBDImpersonadas(IOptions<OpcionesDeCredencialesBDImpersonadas> p_opcionesDeCredenciales)
        {
            opcionesDeCredenciales = p_opcionesDeCredenciales.Value;
        }

        public ICredencialesBD? DameCredencialesBD()
        {
            // "ana/pw@BD1" gives ana, pw and BD1. The user ends at the first '/', the password at
            // the next '@', and the database takes the rest, so "a/b/c@d@e" gives a, b/c and d@e.
            Regex v_decodificadorOracle = new Regex("^(?<Usuario>[^/]*)/(?<Password>[^@]*)@(?<Bd>[\\w\\W]*)$");

            Match v_coincidencia = v_decodificadorOracle.Match(opcionesDeCredenciales.Uid);
            // A Uid not in this form yields credentials with every property null, not a null
            // result.
            if (!v_coincidencia.Success)
            {
                return new CredencialesBD();
            }

            string v_usuario = v_coincidencia.Groups["Usuario"].Value;
            string v_password = v_coincidencia.Groups["Password"].Value;
            string v_bd = v_coincidencia.Groups["Bd"].Value;

            return new CredencialesBD
            {
                Usuario = v_usuario,
                Password = v_password,
                BaseDeDatos = v_bd,
            };
        }
    }
}
