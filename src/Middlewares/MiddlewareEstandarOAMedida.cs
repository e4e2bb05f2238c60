using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.Routing.Template;

namespace Dalrazo.ComunesApi.Middlewares
{
    /// <summary>
    /// Elige automáticamente entre controladores de estandar o a medida
    /// </summary>
    public class MiddlewareEstandarOAMedida
    {
        private readonly EndpointDataSource _endpointDataSource;
        private readonly RequestDelegate _next;

        public MiddlewareEstandarOAMedida(RequestDelegate next, EndpointDataSource endpointDataSource)
        {
            _endpointDataSource = endpointDataSource;
            _next = next;
        }

        public async Task InvokeAsync(HttpContext httpContext)
        {
            // STD and CUS are the leading path segments that pick between the standard and the
            // custom variant.
            string v_path = httpContext.Request.Path;

            if (PrimerTerminoDePathEs(v_path, "STD"))
            {
                //Si es de estandar, pero no existe, se prueba a medida
                RouteEndpoint v_endpoint = ObtenerEndpoint(v_path, httpContext.Request.Method);
                // An explicit STD prefix with no match is retried as CUS. If that fails too, the
                // endpoint is set to null.
                if (v_endpoint == null)
                {
                    string v_pathCambiado = AñadirPrimerTermino(QuitarPrimerTermino(v_path), "CUS");
                    v_endpoint = ObtenerEndpoint(v_pathCambiado, httpContext.Request.Method);
                    EstableceEndpoint(httpContext, v_endpoint, v_pathCambiado);
                }
            }
            else if (PrimerTerminoDePathEs(v_path, "CUS"))
            {
                //Si es a medida, pero no existe, se prueba estandar
                RouteEndpoint v_endpoint = ObtenerEndpoint(v_path, httpContext.Request.Method);
                // Mirror case: an explicit CUS prefix with no match falls back to STD, and to null
                // if neither exists.
                if (v_endpoint == null)
                {
                    string v_pathCambiado = AñadirPrimerTermino(QuitarPrimerTermino(v_path), "STD");
                    v_endpoint = ObtenerEndpoint(v_pathCambiado, httpContext.Request.Method);
                    EstableceEndpoint(httpContext, v_endpoint, v_pathCambiado);
                }
            }
            else
            {
                // With no prefix, CUS is tried before STD. If neither matches, the endpoint is
                // left untouched.
                string v_pathCambiado = AñadirPrimerTermino(v_path, "CUS");
                RouteEndpoint v_endpoint = ObtenerEndpoint(v_pathCambiado, httpContext.Request.Method);
                if (v_endpoint != null)
                {
                    EstableceEndpoint(httpContext, v_endpoint, v_pathCambiado);
                }
                else
                {
                    v_pathCambiado = AñadirPrimerTermino(v_path, "STD");
                    v_endpoint = ObtenerEndpoint(v_pathCambiado, httpContext.Request.Method);
                    if (v_endpoint != null)
                    {
                        EstableceEndpoint(httpContext, v_endpoint, v_pathCambiado);
                    }
                }
            }

            // The request path is never rewritten. Only the endpoint and route values change.
            await _next(httpContext);
        }

        /// <summary>
        /// Comprueba si el primer termino del path es igual a p_termino
        /// </summary>
        /// <param name="p_path">Path a comprobar</param>
        /// <param name="p_termino">Termino a comprobar</param>
        /// <param name="p_ignoreCase">Ignora mayusculas y mayusculas</param>
        /// <returns>true si el primer termino es igual a p_termino, en caso contrario false</returns>
        private bool PrimerTerminoDePathEs(string p_path, string p_termino, bool p_ignoreCase = true)
        {
            var v_path = p_ignoreCase ? p_path.ToLower() : p_path;
            var v_termino = p_ignoreCase ? p_termino.ToLower() : p_termino;

            // The path starts with "/", so index 1 is the first segment. For example, "/std/x"
            // splits to ["", "std", "x"].
            var v_subpaths = v_path.Split("/");
            if (v_subpaths.Length > 1)
            {
                return v_subpaths[1].Equals(v_termino);
            }

            return false;
        }

        /// <summary>
        /// Añade un termino al path en la posicion 1
        /// </summary>
        /// <param name="p_path">Path</param>
        /// <param name="p_termino">Termino a añadir</param>
        /// <returns>El path después de añadirle</returns>
        private string AñadirPrimerTermino(string p_path, string p_termino)
        {
            // "/a/b" becomes "/CUS/a/b". An empty path has a single element and comes back
            // unchanged.
            var v_subpaths = p_path.Split("/");

            if (v_subpaths.Length > 1)
            {
                v_subpaths = v_subpaths.Take(1)
                    .Concat(new[] { p_termino })
                    .Concat(v_subpaths.TakeLast(v_subpaths.Length - 1)).ToArray();
            }

            return string.Join("/", v_subpaths);
        }

        /// <summary>
        /// Quita el primer termino del path
        /// </summary>
        /// <param name="p_path">Path</param>
        /// <returns>Path después de quitar el primer termino</returns>
        private string QuitarPrimerTermino(string p_path)
        {
            // "/std/a/b" becomes "/a/b", and "/std" becomes an empty string.
            var v_subpaths = p_path.Split("/");

            if (v_subpaths.Length > 1)
            {
                v_subpaths = v_subpaths.Take(1)
                    .Concat(v_subpaths.TakeLast(v_subpaths.Length - 2)).ToArray();
            }

            return string.Join("/", v_subpaths);
        }

        /// <summary>
        /// Establece el endpoint elegido, con los valores de ruta que toma del path
        /// </summary>
        /// <param name="p_contexto">Contexto de la petición</param>
        /// <param name="p_endpoint">Endpoint elegido, o null</param>
        /// <param name="p_path">Path con el que se eligió</param>
        private static void EstableceEndpoint(HttpContext p_contexto, RouteEndpoint p_endpoint, string p_path)
        {
            // The values captured during the search are discarded, so the route values are matched
            // again against the chosen pattern and its defaults.
            p_contexto.SetEndpoint(p_endpoint);
            if (p_endpoint != null)
                new TemplateMatcher(TemplateParser.Parse(p_endpoint.RoutePattern.RawText), new RouteValueDictionary(p_endpoint.RoutePattern.Defaults))
                    .TryMatch(p_path, p_contexto.Request.RouteValues);
        }

        /// <summary>
        /// Obtiene el endpoint asociado a un path
        /// </summary>
        /// <param name="p_path">Path</param>
        /// <param name="p_metodo">Método HTTP de la petición</param>
        /// <returns>RouteEndpoint con la coincidencia de ruta</returns>
        private RouteEndpoint ObtenerEndpoint(string p_path, string p_metodo)
        {
            // Shared by every candidate and thrown away afterwards. It only serves as TryMatch's
            // output.
            RouteValueDictionary v_valoresDeRuta = new();
            // Endpoints without method metadata, or with an empty list, accept any verb. Among
            // matches, the lowest Order wins, then the lowest InboundPrecedence. Returns null if
            // nothing matches or there is no data source.
            return _endpointDataSource?
                .Endpoints.Cast<RouteEndpoint>()
                .Where(e =>
                    new TemplateMatcher(TemplateParser.Parse(e.RoutePattern.RawText), new RouteValueDictionary())
                        .TryMatch(p_path, v_valoresDeRuta)
                    && (e.Metadata.GetMetadata<IHttpMethodMetadata>() is not IHttpMethodMetadata v_metodos || v_metodos.HttpMethods.Count == 0
                        || v_metodos.HttpMethods.Contains(p_metodo, StringComparer.OrdinalIgnoreCase)))
                .OrderBy(c => c.Order)
                .ThenBy(c => c.RoutePattern.InboundPrecedence)
                .FirstOrDefault();
        }
    }
}
