/*
 * Registers and serves OpenAPI documentation for a versioned API through Swashbuckle.
 * InicializaDocumentacion runs at service registration: it adds one Swagger document per API
 * version group, loads XML comment files from a configured folder, declares a bearer JWT security
 * scheme, adds operation and document filters, and lets NombreDeEsquema choose schema ids.
 * ConfiguraDocumentacion runs at pipeline setup: it publishes each document as YAML under a route
 * built from the title and points the Swagger UI at those same routes. Both do nothing when
 * documentation is disabled, and both read the same version groups so the UI links match the
 * published documents.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.OpenApi.Models;
using Dalrazo.ComunesApi.Atributos;
using Dalrazo.ComunesApi.Documentacion;
using Dalrazo.ComunesApi.Modelos;
using Swashbuckle.AspNetCore.SwaggerGen;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;

namespace Dalrazo.ComunesApi.Configuracion
{
    public static class ConfiguracionDeDocumentacion
    {
        public static void InicializaDocumentacion(this IServiceCollection p_servicios, OpcionesDeDocumentacion p_opcionesDeDocumentacion, IEnumerable<FilterDescriptor> p_filtrosDeDocumentacion)
        {
            // Returning here adds no SwaggerGen services at all; ConfiguraDocumentacion checks the
            // same flag, so the two stay in step.
            if (!p_opcionesDeDocumentacion.Habilitada) return;
            p_servicios.AddSwaggerGen(p_opcionesDeSwaggerGen =>
            {
                // Derived types are described with oneOf schemas rather than being flattened into
                // the base type.
                p_opcionesDeSwaggerGen.UseOneOfForPolymorphism();

                using ServiceProvider v_servicios = p_servicios.BuildServiceProvider();
                // A temporary provider built from the registrations made so far lets the API info
                // and version provider be read during configuration; the using disposes it when
                // the lambda ends.
                InformacionDelApi v_informacionDelApi = v_servicios.GetRequiredService<InformacionDelApi>();
                IApiVersionDescriptionProvider v_proveedorDeVersion = v_servicios.GetRequiredService<IApiVersionDescriptionProvider>();

                // One document per version group; group v1 becomes document v1 with Version v1,
                // and the same group name later fills {documentName} in the YAML route.
                foreach (ApiVersionDescription v_description in v_proveedorDeVersion.ApiVersionDescriptions)
                {
                    // The description from InformacionDelApi wins; the options description is used
                    // only when that one is null.
                    p_opcionesDeSwaggerGen.SwaggerDoc(v_description.GroupName, new OpenApiInfo
                    {
                        Title = p_opcionesDeDocumentacion.Titulo,
                        Description = v_informacionDelApi.Descripcion ?? p_opcionesDeDocumentacion.Descripcion,
                        Version = v_description.GroupName
                    });
                }

                string v_pathDocumentacion = p_opcionesDeDocumentacion.Ruta;
                IEnumerable<string> v_documentosXml;

                // A missing folder counts as having no XML files, so the documents still build
                // without comments; other IO errors are not caught here.
                try
                {
                    v_documentosXml = Directory.GetFiles(v_pathDocumentacion, "*.xml");
                }
                catch (DirectoryNotFoundException)
                {
                    v_documentosXml = Array.Empty<string>();
                }

                foreach (string v_documentoXml in v_documentosXml)
                {
                    // The true argument also takes the comments of controller classes as tag
                    // descriptions.
                    p_opcionesDeSwaggerGen.IncludeXmlComments(v_documentoXml, true);
                }

                // HTTP bearer scheme whose reference id Bearer is also the key it is registered
                // under, so requirements that refer to Bearer find it.
                OpenApiSecurityScheme v_definicionDeSeguridad = new OpenApiSecurityScheme
                {
                    Scheme = "bearer",
                    BearerFormat = "JWT",
                    Name = "Authorization",
                    Type = SecuritySchemeType.Http,
                    Reference = new OpenApiReference
                    {
                        Id = "Bearer",
                        Type = ReferenceType.SecurityScheme
                    }
                };

                p_opcionesDeSwaggerGen.AddSecurityDefinition(v_definicionDeSeguridad.Reference.Id, v_definicionDeSeguridad);
                p_opcionesDeSwaggerGen.OperationFilter<FiltroDeOperacionVerificaAutorizacion>();
                p_opcionesDeSwaggerGen.OperationFilter<FiltroDeOperacionEnlaceDocumentacion>();
                // Elimina el tipo de contenido de texto.
                p_opcionesDeSwaggerGen.OperationFilter<FiltroDeOperacionEliminaTipoDeContenidoTexto>();

                // Document filters come from the caller as ready-made descriptors and are appended
                // unchanged.
                foreach (FilterDescriptor v_filtro in p_filtrosDeDocumentacion)
                {
                    p_opcionesDeSwaggerGen.DocumentFilterDescriptors.Add(v_filtro);
                }

                p_opcionesDeSwaggerGen.CustomSchemaIds(NombreDeEsquema);
                p_opcionesDeSwaggerGen.IgnoreObsoleteActions();
                p_opcionesDeSwaggerGen.IgnoreObsoleteProperties();
            });
        }

        /// <summary>
        /// Picks a schema id: the Nombre of EsquemaAttribute first, then the DataContract Name,
        /// then the plain type name. For example, a class Cliente marked [DataContract(Name =
        /// "ClienteDto")] and without EsquemaAttribute gets the id ClienteDto. Ids must be unique
        /// across all schemas of a document.
        /// </summary>
        private static string NombreDeEsquema(Type p_tipo)
        {
            EsquemaAttribute v_atributoDeNombreDeEsquema = p_tipo.GetCustomAttribute<EsquemaAttribute>();
            DataContractAttribute v_atributoDeDatos = p_tipo.GetCustomAttribute<DataContractAttribute>();
            if (v_atributoDeNombreDeEsquema is not null && v_atributoDeNombreDeEsquema.Nombre is not null) return v_atributoDeNombreDeEsquema.Nombre;
            else if (v_atributoDeDatos is not null && v_atributoDeDatos.Name is not null) return v_atributoDeDatos.Name;
            else return p_tipo.Name;
        }

        public static void ConfiguraDocumentacion(this IApplicationBuilder app, IApiVersionDescriptionProvider p_proveedorDeVersion, OpcionesDeDocumentacion p_opcionesDeDocumentacion)
        {
            if (p_opcionesDeDocumentacion.Habilitada)
            {
                // Title "Api De Ventas" gives doc/{documentName}/apideventas.yaml, so version v1
                // is served at doc/v1/apideventas.yaml; ToLower follows the current culture.
                string v_plantilla = "doc/{documentName}/" + p_opcionesDeDocumentacion.Titulo.Replace(" ", "").ToLower() + ".yaml";

                app.UseSwagger(p_opciones =>
                {
                    p_opciones.RouteTemplate = v_plantilla;
                    // Advierte al cliente en donde están publicados los endpoints.
                    p_opciones.PreSerializeFilters.Add((p_documento, p_peticionHttp) =>
                    {
                        // Without X-Forwarded-Host the servers list is left as generated; with it,
                        // the server URL is rebuilt from the forwarded headers.
                        if (!p_peticionHttp.Headers.ContainsKey("X-Forwarded-Host")) return;

                        string v_esquema = $"{(p_peticionHttp.Headers.ContainsKey("X-Forwarded-Proto") ? p_peticionHttp.Headers["X-Forwarded-Proto"] : p_peticionHttp.Scheme)}://";
                        string v_host = $"{p_peticionHttp.Headers["X-Forwarded-Host"]}/";
                        string v_prefijo = $"{p_peticionHttp.Headers["X-Forwarded-Prefix"]}";

                        p_documento.Servers = new List<OpenApiServer>
                        {
                            new OpenApiServer { Url = $"{v_esquema}{v_host}{v_prefijo}" }
                        };
                    });
                });

                app.UseSwaggerUI(p_opciones =>
                {
                    // Each version gets a UI entry pointing at the route template with its group
                    // name filled in, labelled in upper case, so v1 is shown as V1.
                    foreach (ApiVersionDescription description in p_proveedorDeVersion.ApiVersionDescriptions)
                    {
                        string v_documentoYaml = description.GroupName;
                        p_opciones.SwaggerEndpoint(v_plantilla.Replace("{documentName}", v_documentoYaml), v_documentoYaml.ToUpperInvariant());
                    }

                    // An empty prefix serves the UI at the application root.
                    p_opciones.RoutePrefix = "";
                    p_opciones.DocumentTitle = p_opcionesDeDocumentacion.Titulo;
                    p_opciones.DisplayRequestDuration();
                    p_opciones.EnableDeepLinking();
                    p_opciones.EnableFilter();
                    p_opciones.ShowCommonExtensions();
                    p_opciones.EnableValidator("https://online.swagger.io/validator");
                    // The browser loads this script from a path relative to the UI page, so the
                    // application must serve a file there.
                    p_opciones.InjectJavascript("js/spyswaui.js");
                });
            }
        }
    }
}
