/*
 * Shared test fixture. It starts the real task server on a loopback address with a free port and
 * puts a recording middleware in front of it. It also creates two temporary SQLite files: the
 * first holds the task server's address in PARAM and one row in USRNOM. Test classes in the
 * "Entorno" collection share one instance, build a back-end service collection over those files
 * with Servicios, and call Peticion to set the current request before resolving services. Llamadas
 * grows while the server runs, so tests poll it rather than read it once.
 */
using System.Collections.Concurrent;
using System.Data;
using System.Security.Claims;
using Dalrazo.ComunesApi.Atributos;
using Dalrazo.ComunesApi.Configuracion;
using Dalrazo.ComunesApi.Modelos;
using Dalrazo.ComunesApi.Servicios;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Xunit;

namespace Dalrazo.ComunesApi.Tests
{
    /// <summary>Constructor de cadenas de conexión SQLite: la base de datos es el fichero de su OrigenDeDatos.</summary>
    [Controlador("Sqlite")]
    public class ConstructorDeCadenaConexionSqlite : IConstructorDeCadenaConexion
    {
        private readonly OpcionesDeBd opciones;
        public ConstructorDeCadenaConexionSqlite(IOptions<OpcionesDeBd> p_opciones) => opciones = p_opciones.Value;
        /// <summary>
        /// The database name in the credentials picks the entry in the configured Permitidas, and
        /// the entry's OrigenDeDatos becomes the file path; with the options from Servicios, "BD1"
        /// resolves to the Bd1 temporary file.
        /// </summary>
        public string CreaCadenaConexion(ICredencialesBD p_credenciales) => "Data Source=" + opciones.Permitidas[p_credenciales.BaseDeDatos].OrigenDeDatos;
    }

    /// <summary>
    /// Registered under the same Controlador value as the string builder above. Each connection it
    /// creates is also stored in Ultima, and ThreadStatic keeps one value per thread, so a test
    /// sees only connections opened on its own thread.
    /// </summary>
    [Controlador("Sqlite")]
    public class ConstructorDeConexionSqlite : IConstructorDeConexion
    {
        /// <summary>La última conexión creada en este hilo.</summary>
        [ThreadStatic] public static IDbConnection Ultima;
        public IDbConnection CreaConexion(string p_cadenaConexion) => Ultima = new SqliteConnection(p_cadenaConexion);
    }

    /// <summary>
    /// Autorizacion is the raw Authorization header, possibly empty, and Cuerpo is the whole
    /// request body as text.
    /// </summary>
    public record Llamada(string Metodo, string Ruta, string Autorizacion, string Cuerpo);

    /// <summary>Dos bases de datos SQLite (BD1 con PARAM y USRNOM, BD2 vacía) y el servidor de tareas en un puerto libre.</summary>
    public class Entorno : IAsyncLifetime
    {
        /// <summary>
        /// The same value signs both the sids and the JWTs configured in Servicios.
        /// </summary>
        public const string Llave = "llave-de-las-pruebas-de-al-menos-32-bytes";
        /// <summary>
        /// A fresh Guid in each file name keeps concurrent runs and the two databases from sharing
        /// a file.
        /// </summary>
        public string Bd1 { get; } = Path.Combine(Path.GetTempPath(), $"dalrazo-{Guid.NewGuid():N}.db");
        public string Bd2 { get; } = Path.Combine(Path.GetTempPath(), $"dalrazo-{Guid.NewGuid():N}.db");
        /// <summary>Las llamadas que ha recibido el servidor de tareas.</summary>
        public ConcurrentQueue<Llamada> Llamadas { get; } = new();
        private WebApplication servidorDeTareas;

        public async Task InitializeAsync()
        {
            // Port 0 lets the operating system choose a free port; the bound address is only known
            // after StartAsync, which is why the PARAM row is written afterwards.
            servidorDeTareas = Dalrazo.ServidorDeTareas.Program.Crea(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
            // Added before StartAsync so it runs ahead of the server's own pipeline. It reads the
            // body to the end, which consumes the stream, then swaps in a MemoryStream with the
            // same text so the real handler can still read it.
            servidorDeTareas.Use(async (p_contexto, p_siguiente) =>
            {
                string v_cuerpo = await new StreamReader(p_contexto.Request.Body).ReadToEndAsync();
                Llamadas.Enqueue(new Llamada(p_contexto.Request.Method, p_contexto.Request.Path, p_contexto.Request.Headers.Authorization, v_cuerpo));
                p_contexto.Request.Body = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(v_cuerpo));
                await p_siguiente();
            });
            await servidorDeTareas.StartAsync();
            // The task server's bound address goes into PARAM with a trailing slash, so calls land
            // under paths such as "/tareas/5/", the form the tests match in Llamadas.
            Ejecuta(Bd1, "CREATE TABLE PARAM(NOMBRE TEXT, VALOR TEXT); CREATE TABLE USRNOM(COD TEXT, PASS TEXT); CREATE TABLE NOTAS(TEXTO TEXT);"
                + $"INSERT INTO PARAM VALUES('DALRAZO_API_URL_TAREAS', '{servidorDeTareas.Urls.First()}/'); INSERT INTO USRNOM VALUES('pepe', 'secreto');");
            Ejecuta(Bd2, "CREATE TABLE NOTAS(TEXTO TEXT);");
        }

        public async Task DisposeAsync()
        {
            await servidorDeTareas.DisposeAsync();
            // Pooled connections keep the database files open; clearing the pools first lets the
            // deletes below succeed.
            SqliteConnection.ClearAllPools();
            File.Delete(Bd1);
            File.Delete(Bd2);
        }

        /// <summary>
        /// Opens a short-lived connection per call, and SQLite creates the file if it is missing.
        /// The command text may hold several statements. The result is the first column of the
        /// first row, or null for statements that return no rows.
        /// </summary>
        public static object Ejecuta(string p_bd, string p_sql)
        {
            using SqliteConnection v_conexion = new SqliteConnection("Data Source=" + p_bd);
            v_conexion.Open();
            using SqliteCommand v_comando = new SqliteCommand(p_sql, v_conexion);
            return v_comando.ExecuteScalar();
        }

        /// <summary>Los servicios de un back end sobre estas bases de datos, con los constructores Oracle y SQLite; las credenciales, las que se pidan.</summary>
        public IServiceCollection Servicios<TProveedor>(Action<OpcionesProveedorConexion> p_credenciales, string p_uid = "pepe/secreto@BD1")
            where TProveedor : class, IProveedorDeConexion
        {
            // Each call returns a new, unbuilt collection, so every test builds its own provider
            // and gets its own singletons.
            IServiceCollection v_servicios = new ServiceCollection().AddLogging().AddHttpContextAccessor();
            // Both entries use the "Sqlite" Controlador, the value carried by the two SQLite
            // constructors in this file.
            v_servicios.Configure<OpcionesDeBd>(o => o.Permitidas = new()
            {
                ["BD1"] = new() { Controlador = "Sqlite", OrigenDeDatos = Bd1 },
                ["BD2"] = new() { Controlador = "Sqlite", OrigenDeDatos = Bd2 }
            });
            // The default uid matches the USRNOM row and the "BD1" key.
            v_servicios.Configure<OpcionesDeCredencialesBDImpersonadas>(o => o.Uid = p_uid);
            v_servicios.Configure<OpcionesDeSid>(o => { o.LlaveSid = Llave; o.DuracionSid = 10; });
            v_servicios.Configure<OpcionesDeJwt>(o => { o.Emisor = "pruebas"; o.Llave = Llave; o.TiempoDeVidaDelTokenDeAcceso = TimeSpan.FromMinutes(5); });
            // Both pairs of constructors are registered before the caller's delegate runs, so the
            // delegate only has to choose how credentials are obtained.
            v_servicios.IncluyeProveedorDeConexion<TProveedor>(o => p_credenciales(o
                .UsaCadenaConexion<ConstructorDeCadenaConexionOracleManagedDA>().UsaConexion<ConstructorDeConexionOracleManagedDA>()
                .UsaCadenaConexion<ConstructorDeCadenaConexionSqlite>().UsaConexion<ConstructorDeConexionSqlite>()));
            v_servicios.AddScoped<IUnidadDeTrabajo, UnidadDeTrabajo>();
            v_servicios.AddScoped<ProveedorDeUrlsSpyApi>();
            v_servicios.AddScoped<IServicioDeEstadoDeTareas, ServicioDeEstadoDeTareasSpyApi>();
            v_servicios.IncluyeServiciosMarcados(typeof(ServicioDeTokens).Assembly);
            return v_servicios;
        }

        /// <summary>Pone como petición en curso la de un usuario, con la cabecera sid dada.</summary>
        public static void Peticion(IServiceProvider p_proveedor, string p_sid = null)
        {
            // Giving the identity an authentication type makes it authenticated. Its "sub" claim
            // is the user the tests later find as the JWT subject.
            DefaultHttpContext v_contexto = new DefaultHttpContext { User = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("sub", "pepe") }, "prueba")) };
            if (p_sid != null) v_contexto.Request.Headers["sid"] = p_sid;
            // HttpContextAccessor keeps the value in an AsyncLocal, so it applies to the current
            // async flow and to work started from it afterwards.
            p_proveedor.GetRequiredService<IHttpContextAccessor>().HttpContext = v_contexto;
        }
    }

    /// <summary>
    /// xUnit creates one Entorno for every class marked [Collection("Entorno")], and the classes in
    /// that collection do not run in parallel with each other.
    /// </summary>
    [CollectionDefinition("Entorno")]
    public class ColeccionEntorno : ICollectionFixture<Entorno> { }
}
