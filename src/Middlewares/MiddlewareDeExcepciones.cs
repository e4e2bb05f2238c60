using System;
using System.Net;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Dalrazo.ComunesApi.Atributos;

namespace Dalrazo.ComunesApi.Middlewares
{
    /// <summary>
    /// Convierte en respuestas HTTP las excepciones cuyo tipo lleva <see cref="RespuestaAttribute"/>, y <see cref="UnauthorizedAccessException"/> en 401
    /// </summary>
    public class MiddlewareDeExcepciones
    {
        private static readonly RespuestaAttribute NoAutorizado = new RespuestaAttribute(HttpStatusCode.Unauthorized, "No autorizado.");
        private readonly RequestDelegate _next;

        public MiddlewareDeExcepciones(RequestDelegate next)
        {
            _next = next;
        }

        public async Task InvokeAsync(HttpContext httpContext)
        {
            try
            {
                await _next(httpContext);
            }
            catch (Exception v_ex) when (DameRespuesta(v_ex) is RespuestaAttribute v_respuesta && !httpContext.Response.HasStarted)
            {
                httpContext.Response.Clear();
                httpContext.Response.StatusCode = v_respuesta.CodigoDeEstado;
                ProblemDetails v_problema = new ProblemDetails
                {
                    Status = v_respuesta.CodigoDeEstado,
                    Title = v_respuesta.Descripcion,
                    Detail = v_ex.Message
                };
                await httpContext.Response.WriteAsJsonAsync(v_problema, (JsonSerializerOptions)null, "application/problem+json");
            }
        }

        /// <summary>
        /// Obtiene la respuesta asociada al tipo de la excepción
        /// </summary>
        /// <param name="p_excepcion">Excepción</param>
        /// <returns>La respuesta, o null si la excepción no tiene respuesta asociada</returns>
        private static RespuestaAttribute DameRespuesta(Exception p_excepcion)
            => p_excepcion.GetType().GetCustomAttribute<RespuestaAttribute>() ?? (p_excepcion is UnauthorizedAccessException ? NoAutorizado : null);
    }
}
