/*
 * Runs before an action and caps integer arguments of parameters marked
 * ElementosLimitadosAttribute at the configured Cantidad. It also gives that value to such
 * parameters when they have no argument at all.
 */
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Dalrazo.ComunesApi.Atributos;
using Dalrazo.ComunesApi.Configuracion;

namespace Dalrazo.ComunesApi.Filtros
{
    /// <summary>
    /// Filtro que limita los elementos a un maximo
    /// </summary>
    public class FiltroMaximoElementos : IActionFilter
    {
        /// <inheritdoc/>
        public void OnActionExecuting(ActionExecutingContext context)
        {
            var v_opciones = context.HttpContext.RequestServices.GetRequiredService<IOptions<OpcionesFiltroMaximoElementos>>().Value;
            int v_maximoRegistros = v_opciones.Cantidad;

            // Only controller actions have a MethodInfo here. Any other descriptor yields null,
            // and the filter does nothing.
            var v_parametros = (context.ActionDescriptor as ControllerActionDescriptor)?.MethodInfo.GetParameters().Where(p => p.GetCustomAttributes<ElementosLimitadosAttribute>().Any());
            if (v_parametros == null || !v_parametros.Any()) return;

            foreach (var v_parametro in v_parametros)
            {
                if (context.ActionArguments.ContainsKey(v_parametro.Name))
                {
                    // Only boxed int values are changed. With Cantidad 50, an argument of 200
                    // becomes 50 and 30 stays 30. Values that are not int, or are at or below the
                    // maximum (negatives included), pass through unchanged.
                    if (context.ActionArguments[v_parametro.Name] is int v_parametroValor && v_parametroValor > v_maximoRegistros)
                    {
                        context.ActionArguments[v_parametro.Name] = v_maximoRegistros;
                    }
                }
                else
                {
                    // An argument missing from ActionArguments gets the maximum itself, not a
                    // default of zero.
                    context.ActionArguments[v_parametro.Name] = v_maximoRegistros;
                }
            }
        }
        /// <inheritdoc/>
        public void OnActionExecuted(ActionExecutedContext context)
        {
        }
    }
}
