/*
 * Runs the example app in memory through WebApplicationFactory and checks over HTTP the served
 * OpenAPI document and UI script, version choice by header, route prefixes, language, dynamic
 * JSON, token permissions, query validation and 404 bodies. One test instead scans assemblies for
 * marked services. Pide is the shared helper that sends a request with its headers.
 */
using System.Net;
using Dalrazo.ComunesApi.Atributos;
using Dalrazo.ComunesApi.Configuracion;
using Dalrazo.ComunesApi.Servicios;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Dalrazo.ComunesApi.Tests
{
    /// <summary>
    /// CasoDePrueba is marked for ICasoDePrueba as transient. The unmarked derived class must not
    /// add a second registration, as the Single check shows.
    /// </summary>
    public interface ICasoDePrueba { }

    [CasoDeUso(typeof(ICasoDePrueba), ServiceLifetime.Transient)]
    public class CasoDePrueba : ICasoDePrueba { }

    public class CasoDePruebaDerivado : CasoDePrueba { }

    /// <summary>
    /// The class fixture starts one app that every test in this class shares.
    /// </summary>
    public class EjemploTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private readonly WebApplicationFactory<Program> fabrica;

        public EjemploTests(WebApplicationFactory<Program> p_fabrica) => fabrica = p_fabrica;

        [Fact]
        public void LasClasesMarcadasSeRegistranParaSuTipoConSuAmbito()
        {
            // Scans both the library assembly and the test assembly for marked classes.
            IServiceCollection v_servicios = new ServiceCollection()
                .IncluyeServiciosMarcados(typeof(ServicioDeTokens).Assembly, typeof(EjemploTests).Assembly);

            // Each marked class is registered for the interface named in its mark, with the
            // lifetime the mark gives.
            Assert.Contains(v_servicios, d => d.ServiceType == typeof(IServicioDeTokens) && d.ImplementationType == typeof(ServicioDeTokens) && d.Lifetime == ServiceLifetime.Singleton);
            Assert.Contains(v_servicios, d => d.ServiceType == typeof(IServicioDeTokensBase) && d.ImplementationType == typeof(ServicioDeTokensBase) && d.Lifetime == ServiceLifetime.Scoped);
            Assert.Contains(v_servicios, d => d.ServiceType == typeof(IServicioDePeticionesSpyApi) && d.ImplementationType == typeof(ServicioDePeticionesSpyApi));
            Assert.Single(v_servicios, d => d.ServiceType == typeof(ICasoDePrueba));
            Assert.Contains(v_servicios, d => d.ImplementationType == typeof(CasoDePrueba) && d.Lifetime == ServiceLifetime.Transient);
        }

        [Fact]
        public async Task ElEjemploSirveLaDocumentacionYElScriptDeLaInterfaz()
        {
            HttpClient v_cliente = fabrica.CreateClient();

            string v_yaml = await v_cliente.GetStringAsync("/doc/v1/ejemplo.yaml");
            Assert.Contains("openapi: 3.0.1", v_yaml);
            Assert.Contains("API de ejemplo construida sobre", v_yaml);
            Assert.Contains("scheme: bearer", v_yaml);
            Assert.Contains("/batch:", v_yaml);
            Assert.Contains("x-apigen-titulo: Artículos", v_yaml);
            Assert.Contains("url: https://dalrazo.example/doc/articulos", v_yaml);
            Assert.Contains("'401':", v_yaml);
            Assert.DoesNotContain("text/plain", v_yaml);
            Assert.Contains("spyswaui.js", await v_cliente.GetStringAsync("/index.html"));
            HttpResponseMessage v_script = await v_cliente.GetAsync("/js/spyswaui.js");
            Assert.Equal(HttpStatusCode.OK, v_script.StatusCode);
            Assert.Contains("spyswaui", await v_script.Content.ReadAsStringAsync());

            HttpRequestMessage v_peticion = new HttpRequestMessage(HttpMethod.Get, "/doc/v1/ejemplo.yaml");
            v_peticion.Headers.Add("X-Forwarded-Host", "api.dalrazo.example");
            v_peticion.Headers.Add("X-Forwarded-Proto", "https");
            v_peticion.Headers.Add("X-Forwarded-Prefix", "ejemplo");
            Assert.Contains("- url: https://api.dalrazo.example/ejemplo", await (await v_cliente.SendAsync(v_peticion)).Content.ReadAsStringAsync());
        }

        /// <summary>
        /// A route starting with "POST " is sent as POST with that prefix removed, and any other
        /// route as GET. A new client is made for each call, and the whole response is returned so
        /// tests can read its headers.
        /// </summary>
        private async Task<(HttpStatusCode Codigo, string Cuerpo, HttpResponseMessage Respuesta)> Pide(string p_ruta, params (string, string)[] p_cabeceras)
        {
            HttpRequestMessage v_peticion = new HttpRequestMessage(p_ruta.StartsWith("POST ") ? HttpMethod.Post : HttpMethod.Get, p_ruta.Replace("POST ", ""));
            foreach ((string v_nombre, string v_valor) in p_cabeceras) v_peticion.Headers.Add(v_nombre, v_valor);
            HttpResponseMessage v_respuesta = await fabrica.CreateClient().SendAsync(v_peticion);
            return (v_respuesta.StatusCode, await v_respuesta.Content.ReadAsStringAsync(), v_respuesta);
        }

        [Fact]
        public async Task LaVersionSeEligeConLaCabeceraXVersion()
        {
            // Version 1.0 is served and reported in api-supported-versions; 2.0 is not supported
            // and gives 400.
            var v_uno = await Pide("/articulos/A1", ("x-version", "1.0"));
            Assert.Equal((HttpStatusCode.OK, "Tornillo", "1.0"), (v_uno.Codigo, v_uno.Cuerpo, v_uno.Respuesta.Headers.GetValues("api-supported-versions").Single()));
            Assert.Equal(HttpStatusCode.BadRequest, (await Pide("/articulos/A1", ("x-version", "2.0"))).Codigo);
        }

        /// <summary>
        /// A route with no prefix and one with CUS reach the same controller, which answers an
        /// object keyed by code. STD reaches another controller, which answers an array of codes.
        /// </summary>
        [Theory]
        [InlineData("/articulos", "{\"A1\":\"Tornillo\"")]
        [InlineData("/CUS/articulos", "{\"A1\":\"Tornillo\"")]
        [InlineData("/STD/articulos", "[\"A1\",\"A2\"")]
        public async Task UnaRutaSinPrefijoVaAMedidaYConPrefijoASuControlador(string p_ruta, string p_inicio)
            => Assert.StartsWith(p_inicio, (await Pide(p_ruta)).Cuerpo);

        /// <summary>
        /// Accept-Language picks the culture when it is supported. No header, or an unsupported one
        /// such as fr-FR, falls back to es-ES, which is also sent back as Content-Language.
        /// </summary>
        [Theory]
        [InlineData(null, "es-ES")]
        [InlineData("en-GB", "en-GB")]
        [InlineData("fr-FR", "es-ES")]
        public async Task ElIdiomaDeLaPeticionSaleDeAcceptLanguage(string p_idioma, string p_esperado)
        {
            var v_respuesta = await Pide("/idioma", p_idioma == null ? Array.Empty<(string, string)>() : new[] { ("Accept-Language", p_idioma) });
            Assert.Equal((p_esperado, p_esperado), (v_respuesta.Cuerpo, v_respuesta.Respuesta.Content.Headers.ContentLanguage.Single()));
        }

        [Fact]
        public async Task ElJsonDinamicoSeLeeYSeDevuelve()
        {
            // The body is read without a fixed type and written back unchanged, nested arrays,
            // objects and null included.
            HttpResponseMessage v_respuesta = await fabrica.CreateClient().PostAsync("/eco", new StringContent("{\"a\":1,\"b\":[true,\"x\",2.5,{\"c\":null}]}", System.Text.Encoding.UTF8, "application/json"));
            Assert.Equal("{\"a\":1,\"b\":[true,\"x\",2.5,{\"c\":null}]}", await v_respuesta.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task LosPermisosElLimiteYElEnumDeUnaAccionProtegida()
        {
            IServicioDeTokens v_tokens = fabrica.Services.GetRequiredService<IServicioDeTokens>();
            // A token from POST /token for pepe carries the needed permission. One generated
            // directly with role rol does not, so it gets 403, while a request with no token gets
            // 401.
            string v_conPermiso = (await Pide("POST /token?usuario=pepe")).Cuerpo;
            string v_sinPermiso = v_tokens.GeneraTokenDeAcceso("r1", "ejemplo", (Dalrazo.ComunesApi.Modelos.IdUsuario)"pepe", "rol");
            (string, string) Autoriza(string p_token) => ("Authorization", "Bearer " + p_token);

            Assert.Equal(HttpStatusCode.Unauthorized, (await Pide("/nombres?orden=asc")).Codigo);
            Assert.Equal(HttpStatusCode.Forbidden, (await Pide("/nombres?orden=asc", Autoriza(v_sinPermiso))).Codigo);
            // orden is read without regard to case, elementos caps the list (2 gives two names),
            // and the call without elementos returns three names. An unknown orden is a 400 whose
            // body names the value.
            Assert.Equal("[\"Tuerca\",\"Tornillo\",\"Remache\"]", (await Pide("/nombres?orden=DESC&elementos=10", Autoriza(v_conPermiso))).Cuerpo);
            Assert.Equal("[\"Arandela\",\"Clavo\"]", (await Pide("/nombres?orden=asc&elementos=2", Autoriza(v_conPermiso))).Cuerpo);
            Assert.Equal("[\"Arandela\",\"Clavo\",\"Remache\"]", (await Pide("/nombres?orden=asc", Autoriza(v_conPermiso))).Cuerpo);
            var v_malo = await Pide("/nombres?orden=Ascendentes", Autoriza(v_conPermiso));
            Assert.Equal((HttpStatusCode.BadRequest, true), (v_malo.Codigo, v_malo.Cuerpo.Contains("'Ascendentes' no es un valor de Orden.")));
        }

        [Fact]
        public async Task UnCodigoDesconocidoEsUn404()
        {
            // An unknown code gives a problem body with a Spanish title, status 404 and a detail
            // that names the code.
            var v_respuesta = await Pide("/articulos/ZZ");
            Assert.Equal((HttpStatusCode.NotFound, "{\"title\":\"No encontrado\",\"status\":404,\"detail\":\"No existe el artículo ZZ.\"}"), (v_respuesta.Codigo, v_respuesta.Cuerpo));
        }
    }
}
