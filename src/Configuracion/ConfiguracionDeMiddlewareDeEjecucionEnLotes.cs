/*
 * Adds batch request middleware at a given path and hooks its events so each sub-request in a
 * batch behaves like a normal request. At batch start the Authorization header and the API
 * versioning feature of the outer request are captured in an EstadoDeSolicitud kept as batch
 * state. Each sub-request then gets that header and feature copied in while it is prepared, a
 * fresh request-services feature before it runs, and that feature disposed after it finishes.
 */
using HttpBatchHandler.Events;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc.Versioning;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrazo.ComunesApi.Configuracion
{
    public static class ConfiguracionDeMiddlewareDeEjecucionEnLotes
    {
        public static void ConfiguraMiddlewareDeEjecucionEnLotes(this IApplicationBuilder p_aplicacion, string p_ruta)
        {
            p_aplicacion.UseBatchMiddleware(p_opciones =>
            {
                p_opciones.Match = p_ruta;
                p_opciones.Events = new Eventos();
            });
        }

        class Eventos : BatchMiddlewareEvents
        {
            public override Task BatchStartAsync(BatchStartContext p_contexto, CancellationToken p_tokenDeCancelacion = default)
            {
                // TryGetValue leaves an empty StringValues when the header is missing, so the
                // state is still built for batches sent without a token.
                p_contexto.Request.Headers.TryGetValue(Microsoft.Net.Http.Headers.HeaderNames.Authorization, out StringValues v_autorizacion);
                IApiVersioningFeature v_caracteristicaDeVersiones = p_contexto.Request.HttpContext.Features.Get<IApiVersioningFeature>();
                EstadoDeSolicitud v_estado = new EstadoDeSolicitud(v_autorizacion, v_caracteristicaDeVersiones);
                p_contexto.State = v_estado;

                return base.BatchStartAsync(p_contexto, p_tokenDeCancelacion);
            }

            public override Task BatchRequestPreparationAsync(BatchRequestPreparationContext p_contexto, CancellationToken p_tokenDeCancelacion = default)
            {
                EstadoDeSolicitud v_estado = p_contexto.State as EstadoDeSolicitud;
                if (v_estado is not null)
                {
                    // TryAdd keeps an Authorization header the sub-request already carries; only
                    // sub-requests without one inherit the outer token.
                    p_contexto.RequestFeature.Headers.TryAdd(Microsoft.Net.Http.Headers.HeaderNames.Authorization, v_estado.AuthorizationHeader);
                }

                // The sub-request sees the same API version information as the outer batch
                // request.
                p_contexto.Features.Set<IApiVersioningFeature>(v_estado.ApiVersioningFeature);

                return base.BatchRequestPreparationAsync(p_contexto, p_tokenDeCancelacion);
            }

            public override Task BatchRequestExecutingAsync(BatchRequestExecutingContext p_contexto, CancellationToken p_tokenDeCancelacion = default)
            {
                IServiceScopeFactory v_fabricaDeAmbitos = p_contexto.Request.HttpContext.RequestServices.GetService<IServiceScopeFactory>();
                // Each sub-request gets its own RequestServicesFeature, which creates a service
                // scope from the factory, so scoped services are not shared between sub-requests.
                RequestServicesFeature v_proveedorDeServicios = new RequestServicesFeature(p_contexto.Request.HttpContext, v_fabricaDeAmbitos);

                p_contexto.Request.HttpContext.Features.Set<IServiceProvidersFeature>(v_proveedorDeServicios);

                return base.BatchRequestExecutingAsync(p_contexto, p_tokenDeCancelacion);
            }

            public override Task BatchRequestExecutedAsync(BatchRequestExecutedContext p_contexto, CancellationToken p_tokenDeCancelacion = default)
            {
                // Disposing the feature ends the scope created for this sub-request; the pattern
                // match skips any other feature type.
                if (p_contexto.Request.HttpContext.Features.Get<IServiceProvidersFeature>() is RequestServicesFeature v_proveedorDeServicios)
                {
                    v_proveedorDeServicios.Dispose();
                }

                return base.BatchRequestExecutedAsync(p_contexto, p_tokenDeCancelacion);
            }
        }

        /// <summary>
        /// Values copied from the outer request into every sub-request of the batch.
        /// </summary>
        record EstadoDeSolicitud(StringValues AuthorizationHeader, IApiVersioningFeature ApiVersioningFeature);
    }
}
