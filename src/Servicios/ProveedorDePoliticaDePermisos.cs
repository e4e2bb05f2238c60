/*
 * Authorization policy provider that serves registered policies from the base provider. For any
 * unknown policy name it builds a policy with a single PermisoDeAutorizacion requirement made from
 * that name and the configured JWT issuer. HandlerDePermisos then checks that requirement against
 * the user's permission claims.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Dalrazo.ComunesApi.Configuracion;
using Dalrazo.ComunesApi.Modelos;
using System.Threading.Tasks;

namespace Dalrazo.ComunesApi.Servicios
{
    public class ProveedorDePoliticaDePermisos : DefaultAuthorizationPolicyProvider
    {
        readonly AuthorizationOptions opcionesDeAutorizacion;
        readonly OpcionesDeJwt opcionesDeJwt;
        readonly IConfiguration configuracion;
        /// <summary>
        /// An initial and maximum count of one makes this an async lock around the lookup and add.
        /// </summary>
        readonly SemaphoreSlim semaforo = new SemaphoreSlim(1, 1);

        public ProveedorDePoliticaDePermisos(IOptions<OpcionesDeJwt> p_opcionesDeJwt, IOptions<AuthorizationOptions> p_opcionesDeAutorizacion, IConfiguration p_configuracion)
        : base(p_opcionesDeAutorizacion)
        {
            opcionesDeAutorizacion = p_opcionesDeAutorizacion.Value;

            opcionesDeJwt = p_opcionesDeJwt.Value;

            configuracion = p_configuracion;
        }

        public override async Task<AuthorizationPolicy> GetPolicyAsync(string policyName)
        {
            // Las opciones de autorización son de toda la aplicación: sus políticas se leen y se añaden de una en una
            await semaforo.WaitAsync();
            try
            {
                // Null when the name is not registered yet.
                AuthorizationPolicy v_politica = await base.GetPolicyAsync(policyName);

                if (v_politica == null)
                {
                    v_politica =
                        new AuthorizationPolicyBuilder()
                        .AddRequirements(new PermisoDeAutorizacion(policyName, opcionesDeJwt.Emisor))
                        .Build()
                    ;

                    // Stored in the shared options that the base provider reads, so the next
                    // request for this name returns it from the base lookup instead of building it
                    // again.
                    opcionesDeAutorizacion.AddPolicy(policyName, v_politica);
                }

                return v_politica;
            }
            finally
            {
                // Released in finally so that an exception does not leave later calls waiting
                // forever.
                semaforo.Release();
            }
        }
    }
}
