/*
 * Exercises the library's middlewares on in-memory hosts built by Servidor.Crea. One group of
 * tests checks exception mapping: exception types with a known response, or carrying a Respuesta
 * attribute, become problem+json responses, and every other exception is left to propagate.
 * Another runs route resolution between CUS and STD prefixes against a fixed endpoint table. The
 * last sends a multipart/mixed batch and splits the multipart/batch reply by its boundary to check
 * each inner response.
 */
using System.Net;
using System.Net.Http.Json;
using Dalrazo.ComunesApi.Atributos;
using Dalrazo.ComunesApi.Configuracion;
using Dalrazo.ComunesApi.Excepciones;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace Dalrazo.ComunesApi.Tests
{
    public class MiddlewaresTests
    {
        /// <summary>
        /// The attribute alone supplies the status code and title; the test expects status 418 with
        /// title "Tetera" and the exception message as the detail.
        /// </summary>
        [Respuesta(418, "Tetera")]
        class TeteraException : Exception
        {
            public TeteraException() : base("Soy una tetera") { }
        }

        /// <summary>
        /// The exception middleware must be registered before the terminal Run, because it can only
        /// catch what is thrown further down the pipeline.
        /// </summary>
        static IHost ServidorQueLanza(Exception p_excepcion)
            => Servidor.Crea(_ => { }, p_app =>
            {
                p_app.ConfiguraMiddlewareDeExcepciones();
                p_app.Run(_ => throw p_excepcion);
            });

        [Theory]
        [InlineData(404, "No encontrado")]
        [InlineData(403, "No permitido")]
        [InlineData(400, "Parametros Incorrectos")]
        [InlineData(401, "No autorizado.")]
        [InlineData(418, "Tetera")]
        public async Task LasExcepcionesConRespuestaSonProblemasHttp(int p_codigo, string p_titulo)
        {
            // Each code maps to one exception type, and anything not listed falls to the
            // attribute-marked type; 401 comes from the framework's UnauthorizedAccessException.
            Exception v_excepcion = p_codigo switch
            {
                404 => new NoExisteException("no está"),
                403 => new NoPermitidoException("no puede"),
                400 => new ParametrosIncorrectosException("mal"),
                401 => new UnauthorizedAccessException("sin sesión"),
                _ => new TeteraException()
            };
            using IHost v_servidor = ServidorQueLanza(v_excepcion);

            HttpResponseMessage v_respuesta = await v_servidor.GetTestClient().GetAsync("/");

            Assert.Equal(p_codigo, (int)v_respuesta.StatusCode);
            // Both the problem media type and the parsed body are checked: Title comes from the
            // mapping, and Detail is the exception message unchanged.
            Assert.Equal("application/problem+json", v_respuesta.Content.Headers.ContentType.MediaType);
            ProblemDetails v_problema = await v_respuesta.Content.ReadFromJsonAsync<ProblemDetails>();
            Assert.Equal(p_titulo, v_problema.Title);
            Assert.Equal(v_excepcion.Message, v_problema.Detail);
        }

        [Fact]
        public async Task LasDemasExcepcionesSiguenSuCamino()
        {
            using IHost v_servidor = ServidorQueLanza(new InvalidOperationException("otra"));

            // TestServer rethrows unhandled server exceptions to the client, so an exception with
            // no mapping reaches the test as itself rather than as a 500 response.
            await Assert.ThrowsAsync<InvalidOperationException>(() => v_servidor.GetTestClient().GetAsync("/"));
        }

        /// <summary>
        /// Cases traced through the table: "/ambos" has GET routes under both prefixes and picks
        /// CUS; "/solo-estandar" exists only under STD and is found there. An explicit prefix is
        /// tried first, and if it misses, the other prefix is tried: "/CUS/solo-estandar" gives STD
        /// and "/STD/solo-a-medida" gives CUS. "/recurso/nuevo" prefers the literal route over
        /// {cod}, and "/nada" matches nothing, so it returns 404.
        /// </summary>
        [Theory]
        [InlineData("/solo-estandar", "estandar")]
        [InlineData("/CUS/solo-estandar", "estandar")]
        [InlineData("/STD/solo-a-medida", "a medida")]
        [InlineData("/ambos", "a medida ambos")]
        [InlineData("/STD/ambos", "estandar ambos")]
        [InlineData("/recurso/5", "a medida 5")]
        [InlineData("/recurso/nuevo", "nuevo literal")]
        [InlineData("/nada", "404")]
        public async Task SinPrefijoSeBuscaAMedidaYLuegoEstandarYCadaUnoCaeEnElOtro(string p_ruta, string p_esperado)
        {
            using IHost v_servidor = Servidor.Crea(s => s.AddRouting(), p_app =>
            {
                // The rewrite must come before UseRouting, so routing sees the prefixed path.
                p_app.ConfiguraMiddlewareEstandarOAMedida();
                p_app.UseRouting();
                p_app.UseEndpoints(e =>
                {
                    e.MapGet("STD/solo-estandar", () => "estandar");
                    e.MapGet("CUS/solo-a-medida", () => "a medida");
                    // A POST route under the same path checks that the GET request for "/ambos"
                    // still lands on the GET handler.
                    e.MapPost("CUS/ambos", () => "a medida post");
                    e.MapGet("STD/ambos", () => "estandar ambos");
                    e.MapGet("CUS/ambos", () => "a medida ambos");
                    e.MapGet("CUS/recurso/{cod}", (string cod) => "a medida " + cod);
                    e.MapGet("CUS/recurso/nuevo", () => "nuevo literal");
                });
            });

            HttpResponseMessage v_respuesta = await v_servidor.GetTestClient().GetAsync(p_ruta);

            Assert.Equal(p_esperado, v_respuesta.StatusCode == HttpStatusCode.NotFound ? "404" : await v_respuesta.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task ElLoteEjecutaCadaPeticionConLaAutorizacionDelLote()
        {
            using IHost v_servidor = Servidor.Crea(_ => { }, p_app =>
            {
                // The handler echoes method, path, query, Authorization and body, so each inner
                // response shows what the inner request carried. "/falla" throws, to see how one
                // failing part is reported.
                p_app.ConfiguraMiddlewareDeEjecucionEnLotes("/batch");
                p_app.Run(async p_contexto =>
                {
                    if (p_contexto.Request.Path == "/falla") throw new InvalidOperationException();
                    await p_contexto.Response.WriteAsync($"{p_contexto.Request.Method} {p_contexto.Request.Path}{p_contexto.Request.QueryString} {p_contexto.Request.Headers.Authorization} {new StreamReader(p_contexto.Request.Body).ReadToEnd()}");
                });
            });
            // Two parts: a POST with a four-byte body "hola" and no Authorization header of its
            // own, and a GET to the throwing path.
            string v_lote = "--b1\r\nContent-Type: application/http; msgtype=request\r\n\r\nPOST /uno?x=1 HTTP/1.1\r\nHost: localhost\r\nContent-Length: 4\r\n\r\nhola\r\n"
                + "--b1\r\nContent-Type: application/http; msgtype=request\r\n\r\nGET /falla HTTP/1.1\r\nHost: localhost\r\n\r\n--b1--\r\n";
            HttpRequestMessage v_peticion = new HttpRequestMessage(HttpMethod.Post, "/batch") { Content = new StringContent(v_lote) };
            v_peticion.Content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("multipart/mixed; boundary=b1");
            v_peticion.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", "abc");

            HttpResponseMessage v_respuesta = await v_servidor.GetTestClient().SendAsync(v_peticion);

            Assert.Equal(HttpStatusCode.OK, v_respuesta.StatusCode);
            Assert.Equal("multipart/batch", v_respuesta.Content.Headers.ContentType.MediaType);
            // Splitting on "--boundary" gives the text before the first part, one piece per part,
            // and the closing "--" remainder, so two parts give four pieces.
            string[] v_partes = (await v_respuesta.Content.ReadAsStringAsync()).Split("--" + v_respuesta.Content.Headers.ContentType.Parameters.Single(p => p.Name == "boundary").Value);
            Assert.Equal(4, v_partes.Length);
            Assert.Contains("Content-Type: application/http; msgtype=response", v_partes[1]);
            Assert.Contains("HTTP/1.1 200 OK", v_partes[1]);
            // "Bearer abc" only appears here because the batch request's Authorization header is
            // copied onto each inner request.
            Assert.Contains("POST /uno?x=1 Bearer abc hola", v_partes[1]);
            // The thrown exception becomes a 500 inside its own part, while the batch as a whole
            // still answers 200.
            Assert.Contains("HTTP/1.1 500 Internal Server Error", v_partes[2]);
            Assert.Equal("--\r\n", v_partes[3]);
        }
    }
}
