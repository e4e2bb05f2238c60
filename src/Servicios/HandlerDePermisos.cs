/*
 * Grants a permission requirement when the user holds a permission claim from the requirement's
 * issuer whose value is one of the requirement's comma-separated permissions.
 */
using Microsoft.AspNetCore.Authorization;
using Dalrazo.ComunesApi.Modelos;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Dalrazo.ComunesApi.Servicios
{
    public class HandlerDePermisos : AuthorizationHandler<PermisoDeAutorizacion>
    {
        protected override Task HandleRequirementAsync(AuthorizationHandlerContext p_contexto, PermisoDeAutorizacion p_permiso)
        {
            // Entries are trimmed and empty ones dropped, so " leer, ,escribir " gives ["leer",
            // "escribir"].
            string[] permisos =
                p_permiso.Permisos
                .Split(",", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

            // Values are compared case-sensitively. When nothing matches, the requirement is left
            // unmet rather than failed.
            if (p_contexto.User.Claims.Any(c => c.Type == ServicioDeTokens.TIPO_CLAIM_PERMISO && c.Issuer == p_permiso.Emisor && permisos.Contains(c.Value)))
                p_contexto.Succeed(p_permiso);

            return Task.CompletedTask;
        }
    }
}
