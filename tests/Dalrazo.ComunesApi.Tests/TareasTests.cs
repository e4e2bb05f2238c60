/*
 * Exercises task services against the real task server from the shared Entorno. Anfitrion starts a
 * host with one task service acting as both the API and the background worker. Each test then
 * starts a task and polls Entorno.Llamadas for the PUT and DELETE requests sent to
 * "/tareas/{cod}/", reading the Estado numbers from the PUT bodies. Because the fixture is shared,
 * calls from all the tests collect in the same queue, and filtering by the task's own Cod keeps
 * them apart.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Text.Json;
using Dalrazo.ComunesApi.Configuracion;
using Dalrazo.ComunesApi.Excepciones;
using Dalrazo.ComunesApi.Modelos;
using Dalrazo.ComunesApi.Servicios;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;
using Guardado = Dalrazo.ComunesApi.Servicios.IServicioDeTareas.Guardado;

namespace Dalrazo.ComunesApi.Tests
{
    [Collection("Entorno")]
    public class TareasTests
    {
        private readonly Entorno entorno;
        public TareasTests(Entorno p_entorno) => entorno = p_entorno;

        /// <summary>Un back end con el servicio de tareas dado, arrancado como servicio alojado, y el estado de las tareas en el servidor de tareas.</summary>
        private IHost Anfitrion<TServicio>(Action<IServiceCollection> p_opciones = null) where TServicio : class, IServicioDeTareas, IHostedService
        {
            IHost v_anfitrion = new HostBuilder().ConfigureServices(s =>
            {
                foreach (ServiceDescriptor v_descriptor in entorno.Servicios<ProveedorDeConexion>(o => o.UsaCredenciales<ProveedorDeCredencialesBDImpersonadas, ICredencialesBD>())) s.Add(v_descriptor);
                s.AddSingleton<TServicio>();
                s.AddSingleton<IServicioDeTareas>(p => p.GetRequiredService<TServicio>());
                s.AddHostedService(p => p.GetRequiredService<TServicio>());
                p_opciones?.Invoke(s);
            }).Start();
            Entorno.Peticion(v_anfitrion.Services);
            return v_anfitrion;
        }

        /// <summary>Espera, como mucho 10 s, a que se cumpla la condición.</summary>
        private static async Task Espera(Func<bool> p_condicion)
        {
            // 200 attempts of 50 ms each give the 10-second limit; the condition is checked before
            // the first delay, so an already true condition returns at once.
            for (int v_intento = 0; !p_condicion(); v_intento++)
            {
                if (v_intento == 200) throw new TimeoutException();
                await Task.Delay(50);
            }
        }

        /// <summary>Los cuerpos de las actualizaciones (PUT) de la tarea, cuando alguna ha llegado al estado dado.</summary>
        private async Task<JsonElement[]> Actualizaciones(long p_cod, EstadoDeTarea p_estado)
        {
            // A local function, so each call reads Llamadas again while the background worker
            // keeps adding to it.
            JsonElement[] Cuerpos() => entorno.Llamadas.Where(l => l.Metodo == "PUT" && l.Ruta == $"/tareas/{p_cod}/").Select(l => JsonDocument.Parse(l.Cuerpo).RootElement).ToArray();
            // Waits until any PUT shows the state, then returns every PUT body for the task in
            // arrival order.
            await Espera(() => Estados(Cuerpos()).Contains(p_estado));
            return Cuerpos();
        }

        private bool Borrada(long p_cod) => entorno.Llamadas.Any(l => l.Metodo == "DELETE" && l.Ruta == $"/tareas/{p_cod}/");

        /// <summary>
        /// Estado travels as the enum's number, so it is read with GetInt32.
        /// </summary>
        private static EstadoDeTarea[] Estados(JsonElement[] p_cuerpos) => p_cuerpos.Select(c => (EstadoDeTarea)c.GetProperty("Estado").GetInt32()).ToArray();

        [Fact]
        public void ElEstadoDeUnaTareaSeGuardaEnElApiDeTareasConElTokenDelUsuario()
        {
            using ServiceProvider v_proveedor = entorno.Servicios<ProveedorDeConexion>(o => o.UsaCredenciales<ProveedorDeCredencialesBDImpersonadas, ICredencialesBD>()).BuildServiceProvider();
            Entorno.Peticion(v_proveedor);
            using IServiceScope v_ambito = v_proveedor.CreateScope();
            IServicioDeEstadoDeTareas v_estado = v_ambito.ServiceProvider.GetRequiredService<IServicioDeEstadoDeTareas>();

            // The state service is synchronous; each call is one HTTP request to the task server.
            Tarea<int, string> v_tarea = v_estado.Crea<int, string>("prueba", 7, EstadoDeTarea.Pendiente);
            v_estado.Actualiza(v_tarea.Cod, "prueba", 7, EstadoDeTarea.Fallida, DateTime.UtcNow, null, "parcial", new ErrorDeTarea { Mensaje = "mal", Codigo = "E1" });
            Tarea<int, string> v_leida = v_estado.DameFicha<int, string>(v_tarea.Cod);
            Tarea<int, string> v_borrada = v_estado.Borra<int, string>(v_tarea.Cod);

            Assert.True(v_tarea.Cod > 0);
            Assert.Equal((7, EstadoDeTarea.Fallida, "parcial", "E1", "mal"), (v_leida.Datos, v_leida.Estado, v_leida.Resultado, v_leida.Error.Codigo, v_leida.Error.Mensaje));
            Assert.Equal(EstadoDeTarea.Fallida, v_borrada.Estado);
            // After the delete, reading the record fails with HttpRequestException rather than
            // returning null.
            Assert.Throws<HttpRequestException>(() => v_estado.DameFicha<int, string>(v_tarea.Cod));
            Llamada v_llamada = entorno.Llamadas.Last(l => l.Ruta == $"/tareas/{v_tarea.Cod}/" && l.Metodo == "DELETE");
            // The header value is "Bearer <token>", so skipping the prefix leaves the JWT; its
            // subject comes from the "sub" claim set by Entorno.Peticion.
            JwtSecurityToken v_token = new JwtSecurityTokenHandler().ReadJwtToken(v_llamada.Autorizacion["Bearer ".Length..]);
            Assert.Equal("pepe", v_token.Subject);
        }

        [Fact]
        public async Task UnaTareaEncoladaRecibeSuTokenSuCodigoYSusServiciosYTerminaFinalizada()
        {
            using IHost v_anfitrion = Anfitrion<ServicioDeTareasEncoladasIlimitadas>();
            // The delegate runs on the background worker, so its arguments are sent back through
            // this source for the test to await.
            TaskCompletionSource<(bool, long, bool)> v_recibido = new();

            Tarea<string, string> v_tarea = v_anfitrion.Services.GetRequiredService<IServicioDeTareas>().EjecutaTarea<string, string>("suma", "datos",
                (Func<CancellationToken, long, IUnidadDeTrabajo, ValueTask<string>>)(async (p_token, p_cod, p_unidad) =>
                {
                    v_recibido.SetResult((p_token.CanBeCanceled, p_cod, p_unidad != null));
                    await Task.Yield();
                    return "resultado " + p_cod;
                }), Guardado.GuardadoHastaFinalizarCorrectamente);

            // The call returns as soon as the task is queued, still Pendiente.
            Assert.Equal(EstadoDeTarea.Pendiente, v_tarea.Estado);
            Assert.Equal((true, v_tarea.Cod, true), await v_recibido.Task);
            JsonElement[] v_cuerpos = await Actualizaciones(v_tarea.Cod, EstadoDeTarea.Finalizada);
            // Exactly two PUTs: EnEjecucion when the task starts, and Finalizada with the result.
            Assert.Equal(new[] { EstadoDeTarea.EnEjecucion, EstadoDeTarea.Finalizada }, Estados(v_cuerpos));
            Assert.Equal("resultado " + v_tarea.Cod, v_cuerpos[1].GetProperty("Resultado").GetString());
            // With GuardadoHastaFinalizarCorrectamente, a successful task is deleted after it
            // finishes.
            await Espera(() => Borrada(v_tarea.Cod));
        }

        /// <summary>
        /// Rows traced: TareaFallidaException keeps its own code and result and, with
        /// GuardadoHastaFinalizarCorrectamente, is kept. Any other exception gets code "00", a null
        /// result, and is deleted under GuardadoHastaFinalizar. An interruption returns the task to
        /// Pendiente in the queued service but marks it Interrumpida in the parallel one.
        /// </summary>
        public static TheoryData<string, Exception, Guardado, EstadoDeTarea, string, bool> Fallos => new()
        {
            { nameof(ServicioDeTareasEncoladasIlimitadas), new TareaFallidaException<string>("E1", "mal", "parcial"), Guardado.GuardadoHastaFinalizarCorrectamente, EstadoDeTarea.Fallida, "E1", false },
            { nameof(ServicioDeTareasEncoladasIlimitadas), new InvalidOperationException("roto"), Guardado.GuardadoHastaFinalizar, EstadoDeTarea.Fallida, "00", true },
            { nameof(ServicioDeTareasEncoladasIlimitadas), new TareaInterrumpidaException<string>("cortada", "parcial"), Guardado.GuardadoHastaFinalizarCorrectamente, EstadoDeTarea.Pendiente, null, false },
            { nameof(ServicioDeTareasEnParalelo), new TareaFallidaException<string>("E2", "mal", "parcial"), Guardado.GuardadoHastaFinalizarCorrectamente, EstadoDeTarea.Fallida, "E2", false },
            { nameof(ServicioDeTareasEnParalelo), new TareaInterrumpidaException<string>("cortada", "parcial"), Guardado.GuardadoHastaFinalizar, EstadoDeTarea.Interrumpida, null, true },
        };

        [Theory]
        [MemberData(nameof(Fallos))]
        public async Task UnaTareaQueFallaGuardaSuErrorSegunSuModo(string p_servicio, Exception p_excepcion, Guardado p_guardado, EstadoDeTarea p_estado, string p_codigo, bool p_borrada)
        {
            using IHost v_anfitrion = p_servicio == nameof(ServicioDeTareasEnParalelo) ? Anfitrion<ServicioDeTareasEnParalelo>() : Anfitrion<ServicioDeTareasEncoladasIlimitadas>();
            IHttpContextAccessor v_accesor = v_anfitrion.Services.GetRequiredService<IHttpContextAccessor>();
            HttpContext v_peticion = v_accesor.HttpContext;

            Tarea<string, string> v_tarea = v_anfitrion.Services.GetRequiredService<IServicioDeTareas>().EjecutaTarea<string, string>("falla", "datos",
                (Func<CancellationToken, ValueTask<string>>)(async p_token => { await Task.Yield(); throw p_excepcion; }), p_guardado);

            // Starting a task must not replace the caller's current request in the accessor.
            Assert.Same(v_peticion, v_accesor.HttpContext);

            JsonElement v_ultima = (await Actualizaciones(v_tarea.Cod, p_estado)).Last();
            // Only the generic exception, code "00", leaves Resultado null; the task exceptions
            // carry "parcial".
            Assert.Equal(p_estado == EstadoDeTarea.Fallida && p_codigo == "00" ? null : "parcial", v_ultima.GetProperty("Resultado").GetString());
            if (p_codigo == null)
                Assert.Equal(JsonValueKind.Null, v_ultima.GetProperty("Error").ValueKind);
            else
                Assert.Equal((p_codigo, p_excepcion.Message), (v_ultima.GetProperty("Error").GetProperty("Codigo").GetString(), v_ultima.GetProperty("Error").GetProperty("Mensaje").GetString()));
            if (p_borrada) await Espera(() => Borrada(v_tarea.Cod));
            else
            {
                // The current request is set again before a new scope reads the saved record.
                Entorno.Peticion(v_anfitrion.Services);
                using IServiceScope v_ambito = v_anfitrion.Services.CreateScope();
                Assert.Equal(p_estado, v_ambito.ServiceProvider.GetRequiredService<IServicioDeEstadoDeTareas>().DameFicha<string, string>(v_tarea.Cod).Estado);
            }
        }

        [Fact]
        public void UnaTareaSinGuardadoSeBorraAlCrearla()
        {
            using IHost v_anfitrion = Anfitrion<ServicioDeTareasEnParalelo>();

            Tarea<string, string> v_tarea = v_anfitrion.Services.GetRequiredService<IServicioDeTareas>().EjecutaTarea<string, string>("sin guardar", "datos",
                (Func<CancellationToken, ValueTask<string>>)(p_token => ValueTask.FromResult("hecho")), Guardado.SinGuardado);

            // No waiting here: the DELETE has already been recorded when EjecutaTarea returns, and
            // no PUT was ever sent.
            Assert.True(Borrada(v_tarea.Cod));
            Assert.DoesNotContain(entorno.Llamadas, l => l.Metodo == "PUT" && l.Ruta == $"/tareas/{v_tarea.Cod}/");
        }

        [Fact]
        public async Task UnaColaLimitadaLlenaDescartaLaTarea()
        {
            using IHost v_anfitrion = Anfitrion<ServicioDeTareasEncoladasLimitadas>(s => s.Configure<OpcionesDeServicioDeTareasEncoladasLimitadas>(o => o.Capacidad = 1));
            IServicioDeTareas v_tareas = v_anfitrion.Services.GetRequiredService<IServicioDeTareas>();
            // v_empezada reports that the first task is running; v_sigue keeps every task blocked
            // until the test releases it.
            TaskCompletionSource v_empezada = new(), v_sigue = new();
            Func<CancellationToken, ValueTask<string>> v_espera = async p_token => { v_empezada.TrySetResult(); await v_sigue.Task; return "hecho"; };

            Tarea<string, string> v_primera = v_tareas.EjecutaTarea<string, string>("primera", "", v_espera, Guardado.GuardadoHastaFinalizarCorrectamente);
            // Once the first task is running it no longer occupies the queue, so with Capacidad 1
            // the second fills the only slot and the third finds the queue full.
            await v_empezada.Task;
            Tarea<string, string> v_segunda = v_tareas.EjecutaTarea<string, string>("segunda", "", v_espera, Guardado.GuardadoHastaFinalizarCorrectamente);
            Tarea<string, string> v_tercera = v_tareas.EjecutaTarea<string, string>("tercera", "", v_espera, Guardado.GuardadoHastaFinalizarCorrectamente);
            v_sigue.SetResult();

            // The second is Pendiente and the third Descartada; after the release, the first and
            // then the second both reach Finalizada.
            Assert.Equal((EstadoDeTarea.Pendiente, EstadoDeTarea.Descartada), (v_segunda.Estado, v_tercera.Estado));
            await Actualizaciones(v_primera.Cod, EstadoDeTarea.Finalizada);
            await Actualizaciones(v_segunda.Cod, EstadoDeTarea.Finalizada);
        }

        [Fact]
        public void UnDelegadoSinValueTaskOSinTokenNoSeEjecuta()
        {
            using IHost v_anfitrion = Anfitrion<ServicioDeTareasEncoladasIlimitadas>();
            IServicioDeTareas v_tareas = v_anfitrion.Services.GetRequiredService<IServicioDeTareas>();

            // A delegate that does not return ValueTask, or that takes no CancellationToken, is
            // rejected with ArgumentException when the call is made.
            Assert.Throws<ArgumentException>(() => v_tareas.EjecutaTarea<string, string>("", "", (Func<CancellationToken, string>)(p_token => ""), Guardado.SinGuardado));
            Assert.Throws<ArgumentException>(() => v_tareas.EjecutaTarea<string, string>("", "", (Func<ValueTask<string>>)(() => ValueTask.FromResult("")), Guardado.SinGuardado));
        }
    }
}
