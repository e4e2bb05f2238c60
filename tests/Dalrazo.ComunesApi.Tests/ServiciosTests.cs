/*
 * Tests for service registration and assorted utilities: module discovery, service lifetimes,
 * email sending, embedded static files, Swagger documentation of IDbConnection parameters, and the
 * dynamic JSON converter. The small types at the top are fixtures: a module to be discovered, a
 * service that depends on a clock, its options, and an email template provider. EnsambladoRoto
 * builds, once per process, an assembly whose types cannot be loaded. Tests that must still work
 * when such an assembly is in the AppDomain force it in first.
 */
using System.Composition.Hosting;
using System.Data;
using System.Dynamic;
using System.Reflection;
using System.Reflection.Emit;
using System.Text.Json;
using Dalrazo.ComunesApi.Configuracion;
using Dalrazo.ComunesApi.Conversores;
using Dalrazo.ComunesApi.Documentacion;
using Dalrazo.ComunesApi.Modelos;
using Dalrazo.ComunesApi.Servicios;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.OpenApi.Models;
using netDumbster.smtp;
using Swashbuckle.AspNetCore.SwaggerGen;
using Xunit;

namespace Dalrazo.ComunesApi.Tests
{
    /// <summary>
    /// An empty IModulo that the module container must discover by scanning the loaded assemblies.
    /// </summary>
    public class ModuloDePrueba : IModulo { }

    public interface IReloj { DateTime Ahora { get; } }
    public class Reloj : IReloj { public DateTime Ahora => DateTime.UtcNow; }
    public interface ISaludo { string Saluda(); }
    /// <summary>
    /// Takes IReloj through its constructor, so resolving it checks that the clock registered by
    /// the options is injected.
    /// </summary>
    public class Saludo : ISaludo
    {
        public IReloj Reloj { get; }
        public Saludo(IReloj p_reloj) => Reloj = p_reloj;
        public string Saluda() => "hola a las " + Reloj.Ahora.Hour;
    }

    public class OpcionesDeSaludo : OpcionesDeServicio
    {
        /// <summary>
        /// Lifetimes left unset keep the default from OpcionesDeServicio; this switches the service
        /// to one instance for the application.
        /// </summary>
        public OpcionesDeSaludo UnicoPorAplicacion() { CicloDeVida = ServiceLifetime.Singleton; return this; }
        /// <summary>
        /// The clock is registered as transient, so every resolution creates a new Reloj.
        /// </summary>
        public OpcionesDeSaludo UsaReloj() { Usa<IReloj, Reloj>(ServiceLifetime.Transient); return this; }
    }

    public class PlantillasDePrueba : IProveedorDePlantillasDeEmail
    {
        /// <summary>
        /// Subject is fixed; the HTML holds one paragraph per key-value pair, in input order.
        /// </summary>
        public (string Asunto, string Html) DamePlantillas(IEnumerable<(string Clave, object Valor)> p_valores)
            => ("Pedido", string.Join("", p_valores.Select(v => $"<p>{v.Clave}={v.Valor}</p>")));
    }

    public class ServiciosTests
    {
        /// <summary>Un ensamblado cargado cuyo tipo deriva de otro de un ensamblado que no está.</summary>
        private static readonly Lazy<Assembly> EnsambladoRoto = new(() =>
        {
            PersistedAssemblyBuilder v_ausente = new PersistedAssemblyBuilder(new AssemblyName("Ausente"), typeof(object).Assembly);
            TypeBuilder v_base = v_ausente.DefineDynamicModule("Ausente").DefineType("Ausente.Base", TypeAttributes.Public);
            v_base.CreateType();
            PersistedAssemblyBuilder v_roto = new PersistedAssemblyBuilder(new AssemblyName("Roto"), typeof(object).Assembly);
            v_roto.DefineDynamicModule("Roto").DefineType("Roto.Derivado", TypeAttributes.Public, v_base).CreateType();
            using MemoryStream v_ensamblado = new MemoryStream();
            v_roto.Save(v_ensamblado);
            return Assembly.Load(v_ensamblado.ToArray());
        });

        [Fact]
        public void ElContenedorDeModulosExportaLosModulosDeLosEnsambladosCargados()
        {
            // Loads the broken assembly before the scan, so module discovery has to get past it.
            _ = EnsambladoRoto.Value;
            using ServiceProvider v_proveedor = new ServiceCollection().IncluyeContenedorDeModulos().BuildServiceProvider();

            Assert.Contains(v_proveedor.GetRequiredService<CompositionHost>().GetExports<IModulo>(), m => m is ModuloDePrueba);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ElServicioYSuImplementacionSonUnaInstanciaConLosServiciosQueUsa(bool p_singleton)
        {
            using ServiceProvider v_proveedor = new ServiceCollection()
                .IncluyeServicio<ISaludo, Saludo, OpcionesDeSaludo>(o => { o.UsaReloj(); if (p_singleton) o.UnicoPorAplicacion(); })
                .BuildServiceProvider();
            using IServiceScope v_ambito1 = v_proveedor.CreateScope(), v_ambito2 = v_proveedor.CreateScope();

            ISaludo v_saludo = v_ambito1.ServiceProvider.GetRequiredService<ISaludo>();

            // Within one scope, the interface and the concrete type resolve to the same object.
            Assert.Same(v_saludo, v_ambito1.ServiceProvider.GetRequiredService<Saludo>());
            // Across two scopes the instance is shared only when the singleton option was set.
            Assert.Equal(p_singleton, ReferenceEquals(v_saludo, v_ambito2.ServiceProvider.GetRequiredService<ISaludo>()));
            Assert.IsType<Reloj>(((Saludo)v_saludo).Reloj);
            // Two resolutions of IReloj in the same scope differ, which shows the transient
            // lifetime from UsaReloj.
            Assert.NotSame(v_ambito1.ServiceProvider.GetRequiredService<IReloj>(), v_ambito1.ServiceProvider.GetRequiredService<IReloj>());
        }

        [Fact]
        public void ElEmailLlegaAlServidorSmtpConSuPlantilla()
        {
            using SimpleSmtpServer v_servidor = SimpleSmtpServer.Start();
            EnvioDeEmails v_envio = new EnvioDeEmails(Options.Create(new OpcionesDeEnvioDeEmails { Host = "127.0.0.1", Puerto = v_servidor.Configuration.Port }));
            (string v_asunto, string v_html) = ((IProveedorDePlantillasDeEmail)new PlantillasDePrueba()).DamePlantillas(new { Cliente = "Ana", Total = 3 });

            v_envio.Envia(new Email("tienda@dalrazo.example"), new Email("ana@dalrazo.example"), v_asunto, v_html);

            // Assert.Single also checks that exactly one message reached the server.
            SmtpMessage v_mensaje = Assert.Single(v_servidor.ReceivedEmail);
            Assert.Equal("tienda@dalrazo.example", v_mensaje.FromAddress.Address);
            Assert.Equal("ana@dalrazo.example", Assert.Single(v_mensaje.ToAddresses).Address);
            Assert.Equal("Pedido", v_mensaje.Subject);
            Assert.Contains("Content-Type: text/html", v_mensaje.Data);
            // The first MIME part carries the template HTML; Trim removes the line endings the
            // transport adds.
            Assert.Equal("<p>Cliente=Ana</p><p>Total=3</p>", v_mensaje.MessageParts[0].BodyData.Trim());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LosFicherosIncrustadosDeLaLibreriaSeSirvenDesdeSuWwwroot(bool p_incluyeAreas)
        {
            // A fresh builder gives an environment whose web root provider has not yet been
            // changed by another test.
            var v_entorno = WebApplication.CreateBuilder().Environment;

            v_entorno.UseLibraryStaticFiles<FicherosEstaticosDeComunesApi>(p_incluyeAreas);

            Assert.True(v_entorno.WebRootFileProvider.GetFileInfo("js/spyswaui.js").Exists);
        }

        [Fact]
        public void LosFicherosIncrustadosSeBuscanAunqueUnEnsambladoCargadoNoPuedaCargarSusTipos()
        {
            _ = EnsambladoRoto.Value;
            var v_entorno = WebApplication.CreateBuilder().Environment;

            // Same file as the test above, found through a marker type while the broken assembly
            // is loaded.
            v_entorno.UsaFicherosEstaticosIncrustados<IStaticFileLib>();

            Assert.True(v_entorno.WebRootFileProvider.GetFileInfo("js/spyswaui.js").Exists);
        }

        [Fact]
        public void ElParametroIDbConnectionSeDocumentaComoLaCabeceraSsid()
        {
            // One action parameter of type IDbConnection, plus an operation that already lists its
            // expanded "conexion.ConnectionString" parameter and an ordinary "cod".
            ApiDescription v_descripcion = new ApiDescription { ActionDescriptor = new ActionDescriptor { Parameters = new[] { new ParameterDescriptor { Name = "conexion", ParameterType = typeof(IDbConnection) } } } };
            OpenApiOperation v_operacion = new OpenApiOperation { Parameters = new List<OpenApiParameter> { new() { Name = "conexion.ConnectionString" }, new() { Name = "cod" } } };

            // Only the ApiDescription is supplied; the other context arguments are null.
            new DocIDbConnectionFilter().Apply(v_operacion, new OperationFilterContext(v_descripcion, null, null, null));

            // The expanded connection parameter is removed, "cod" keeps its position, and "ssid"
            // is appended last as a header.
            Assert.Equal(new[] { "cod", "ssid" }, v_operacion.Parameters.Select(p => p.Name));
            Assert.Equal(ParameterLocation.Header, v_operacion.Parameters[1].In);
            // The filter also adds a 401 response to the operation.
            Assert.Equal("No autorizado.", v_operacion.Responses["401"].Description);
        }

        [Fact]
        public void ElConversorDinamicoLeeObjetosDinamicosYEscribeCualquierObjeto()
        {
            JsonSerializerOptions v_opciones = new JsonSerializerOptions { Converters = { new ConversorDynamic() } };

            // Traced values: 1 fits an int, 5000000000 overflows int and becomes long, 2.5 becomes
            // double, ISO date-time text becomes DateTime, arrays become object[], and nested
            // objects become ExpandoObject.
            dynamic v_leido = JsonSerializer.Deserialize<object>("{\"a\":1,\"b\":5000000000,\"c\":2.5,\"d\":\"2024-01-02T03:04:05\",\"e\":[true,null,\"x\"],\"f\":{\"g\":false}}", v_opciones);

            Assert.IsType<ExpandoObject>(v_leido);
            Assert.Equal((1, 5000000000L, 2.5, new DateTime(2024, 1, 2, 3, 4, 5)), ((int)v_leido.a, (long)v_leido.b, (double)v_leido.c, (DateTime)v_leido.d));
            Assert.Equal(new object[] { true, null, "x" }, (object[])v_leido.e);
            Assert.False((bool)v_leido.f.g);
            // Writing the values just read gives back the exact input text, including the
            // date-time form.
            Assert.Equal("{\"a\":1,\"b\":5000000000,\"c\":2.5,\"d\":\"2024-01-02T03:04:05\",\"e\":[true,null,\"x\"],\"f\":{\"g\":false}}", JsonSerializer.Serialize<object>(v_leido, v_opciones));
            Assert.Equal("{\"Lista\":[1,\"dos\"],\"Mapa\":{\"k\":\"v\"},\"Estado\":3}",
                JsonSerializer.Serialize<object>(new { Lista = new List<object> { 1, "dos" }, Mapa = new Dictionary<string, string> { ["k"] = "v" }, Estado = EstadoDeTarea.Fallida }, v_opciones));
            Assert.Equal("{\"Id\":\"0f8fad5b-d9cb-469f-a165-70867728950e\",\"Duracion\":\"01:02:03\",\"Momento\":\"2024-01-02T03:04:05+01:00\"}",
                JsonSerializer.Serialize<object>(new { Id = new Guid("0f8fad5b-d9cb-469f-a165-70867728950e"), Duracion = new TimeSpan(1, 2, 3), Momento = new DateTimeOffset(2024, 1, 2, 3, 4, 5, TimeSpan.FromHours(1)) }, v_opciones));
        }
    }
}
