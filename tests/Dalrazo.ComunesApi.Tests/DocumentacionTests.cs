/*
 * Starts a host with one small controller and asks Swashbuckle directly for the v1 document. It
 * then checks how schemas are named and which security the documentation setup adds to each
 * action.
 */
using System.Runtime.Serialization;
using Dalrazo.ComunesApi.Atributos;
using Dalrazo.ComunesApi.Configuracion;
using Dalrazo.ComunesApi.Modelos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.Swagger;
using Xunit;

namespace Dalrazo.ComunesApi.Tests
{
    /// <summary>
    /// Three ways a schema gets its name: the Esquema attribute, a DataContract name, or, with
    /// neither, the class name. All three must appear in the components.
    /// </summary>
    [Esquema("ArticuloApi")]
    public class ArticuloConEsquema
    {
        public PedidoConContrato Pedido { get; set; }
        public LineaSinNombre Linea { get; set; }
    }

    [DataContract(Name = "PedidoApi")]
    public class PedidoConContrato
    {
        [DataMember] public int Cod { get; set; }
    }

    public class LineaSinNombre
    {
        public int Cantidad { get; set; }
    }

    /// <summary>
    /// Authorize on the controller protects every action, and AllowAnonymous lifts it for Publico.
    /// Only the protected action may get 401, 403 and a Bearer requirement.
    /// </summary>
    [ApiController]
    [Authorize]
    public class EsquemasController : ControllerBase
    {
        [HttpGet("esquemas/privado")]
        public ArticuloConEsquema Privado() => null;

        [AllowAnonymous]
        [HttpGet("esquemas/publico")]
        public PedidoConContrato Publico() => null;
    }

    public class DocumentacionTests
    {
        [Fact]
        public void LosEsquemasTomanSuNombreDelAtributoYSoloLoProtegidoPideAutorizacion()
        {
            OpcionesDeDocumentacion v_opciones = new OpcionesDeDocumentacion { Habilitada = true, Titulo = "Prueba", Ruta = "sin-comentarios-xml" };
            using IHost v_servidor = Servidor.Crea(s =>
            {
                s.AddControllers().AddApplicationPart(typeof(EsquemasController).Assembly);
                s.IncluyeVersionadoDelApi();
                s.AddSingleton(new InformacionDelApi());
                s.InicializaDocumentacion(v_opciones, Array.Empty<Swashbuckle.AspNetCore.SwaggerGen.FilterDescriptor>());
            }, p_app => p_app.UseRouting().UseEndpoints(e => e.MapControllers()));

            // The document is built straight from ISwaggerProvider, without an HTTP request.
            OpenApiDocument v_documento = v_servidor.Services.GetRequiredService<ISwaggerProvider>().GetSwagger("v1");

            // The keys are sorted before comparing, so the order in which the schemas were added
            // does not matter.
            Assert.Equal(new[] { "ArticuloApi", "LineaSinNombre", "PedidoApi" }, v_documento.Components.Schemas.Keys.Order());
            OpenApiOperation v_privado = v_documento.Paths["/esquemas/privado"].Operations[OperationType.Get];
            OpenApiOperation v_publico = v_documento.Paths["/esquemas/publico"].Operations[OperationType.Get];
            // The protected action gets Spanish descriptions for 401 and 403, and exactly one
            // security requirement that points at the Bearer scheme.
            Assert.Equal(("No autorizado", "Prohibido", "Bearer"), (v_privado.Responses["401"].Description, v_privado.Responses["403"].Description, v_privado.Security.Single().Keys.Single().Reference.Id));
            Assert.False(v_publico.Responses.ContainsKey("401"));
            Assert.Empty(v_publico.Security);
            Assert.Equal("Prueba", v_documento.Info.Title);
        }
    }
}
