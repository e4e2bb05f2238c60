using System;
using System.Linq;
using System.Reflection;
using Dalrazo.ComunesApi.Atributos;
using Microsoft.OpenApi.Any;
using Microsoft.OpenApi.Interfaces;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Dalrazo.ComunesApi.Documentacion
{
    /// <summary>
    /// Filtro que nos permite añadir extensiones al documento OpenApi
    /// </summary>
    public class FiltroDeDocumentoIncluyeExtensiones : IDocumentFilter
    {
        /// <summary>
        /// Aplica extensiones configuradas con <see cref="ExtensionOpenApiAttribute"/>
        /// </summary>
        /// <param name="p_documento">Documento OpenApi</param>
        /// <param name="p_contexto">Contexto del documento</param>
        public void Apply(OpenApiDocument p_documento, DocumentFilterContext p_contexto)
        {
            // Runs once per action, so a controller with several actions is visited several times.
            // The TryAdd below makes those repeats harmless.
            foreach (var v_descripcion in p_contexto.ApiDescriptions)
            {
                // Solo sirve para aplicar extensiones para operaciones, por eso se obtiene el nombre del controlador
                if (!v_descripcion.TryGetMethodInfo(out MethodInfo v_metodo)) continue;

                Type v_controlador = v_metodo.DeclaringType;
                // Attributes are read from the class declaring the action method, not from the
                // method.
                var v_atributos = v_controlador.GetCustomAttributes<ExtensionOpenApiAttribute>();

                // Si no se ha configurado ningún atributo no se aplican las extensiones
                if (!v_atributos.Any()) continue;

                // Se quita el nombre del controlador
                if (!v_controlador.Name.EndsWith("Controller")) continue;
                // For example, "UsuariosController" gives "Usuarios", which must equal the tag
                // name exactly.
                var v_nombre = v_controlador.Name[..^"Controller".Length];

                // Se busca el tag correspondiente también
                OpenApiTag v_tag = p_documento.Tags
                    .SingleOrDefault(p_tag => p_tag.Name == v_nombre);

                // SingleOrDefault throws if two tags share that name. A controller without a tag
                // gets no extensions.
                if (v_tag == null) continue;

                // Se añaden las extensiones
                if (v_tag.Extensions == null)
                    v_tag.Extensions = new System.Collections.Generic.Dictionary<string, IOpenApiExtension>();

                foreach (var v_atributo in v_atributos)
                {
                    // Only string values are supported. Any other type throws and stops document
                    // generation.
                    IOpenApiAny v_extension = v_atributo.Valor switch {
                        string v_elemento
                            => new OpenApiString(v_elemento),
                        _ => throw new System.NotSupportedException(),
                    };

                    // If an extension name already exists, the first value stays.
                    v_tag.Extensions.TryAdd(v_atributo.Extension, v_extension);
                }
            }
        }
    }
}
