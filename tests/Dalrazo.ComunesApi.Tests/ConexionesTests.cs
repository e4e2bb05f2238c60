/*
 * Tests for the connection layer. Most tests build services through the shared Entorno fixture,
 * choose a connection provider and credential providers, and prepare a request. Each then resolves
 * IDbConnection or a unit of work from a new scope, to check which SQLite file was opened, when
 * access is refused and what a unit of work keeps. Nota, ContextoDeNotas and CasoDeNotas are
 * helpers for the unit-of-work and Entity Framework tests. The Oracle tests only build strings,
 * connections and contexts and never open them.
 */
using System.Data;
using Dalrazo.ComunesApi.Configuracion;
using Dalrazo.ComunesApi.Modelos;
using Dalrazo.ComunesApi.Servicios;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Oracle.ManagedDataAccess.Client;
using Xunit;

namespace Dalrazo.ComunesApi.Tests
{
    /// <summary>
    /// Entity for the Entity Framework test; Id is its key by convention, and the SQL checks read
    /// its Texto column back with group_concat.
    /// </summary>
    public class Nota
    {
        public int Id { get; set; }
        public string Texto { get; set; }
    }

    public class ContextoDeNotas : DbContext
    {
        public ContextoDeNotas(DbContextOptions<ContextoDeNotas> p_opciones) : base(p_opciones) { }
        public DbSet<Nota> Notas { get; set; }
    }

    /// <summary>
    /// Use case that inserts one note through the unit of work's open transaction, inside the base
    /// class's Ejecuta. It throws when p_falla is true, so a test can see whether the insert
    /// survives a normal end and a failing one.
    /// </summary>
    public class CasoDeNotas : CasoDeUso
    {
        private readonly IUnidadDeTrabajo unidadDeTrabajo;
        public CasoDeNotas(IUnidadDeTrabajo p_unidadDeTrabajo) : base(p_unidadDeTrabajo) => unidadDeTrabajo = p_unidadDeTrabajo;

        public void Anota(string p_texto, bool p_falla) => Ejecuta(() =>
        {
            using IDbCommand v_comando = unidadDeTrabajo.Transaccion.Connection.CreateCommand();
            // Enlists the command in the unit's transaction, so the insert is committed or rolled
            // back with it.
            v_comando.Transaction = unidadDeTrabajo.Transaccion;
            v_comando.CommandText = $"INSERT INTO NOTAS VALUES('{p_texto}')";
            v_comando.ExecuteNonQuery();
            // The failure comes after the row is already written inside the transaction.
            if (p_falla) throw new InvalidOperationException("falla");
        });
    }

    /// <summary>
    /// The xUnit collection shares one Entorno fixture with the other classes in it and keeps them
    /// from running in parallel.
    /// </summary>
    [Collection("Entorno")]
    public class ConexionesTests
    {
        private readonly Entorno entorno;
        public ConexionesTests(Entorno p_entorno) => entorno = p_entorno;

        /// <summary>
        /// Compares databases by file name only; for example, a data source of /tmp/x/BD2.db gives
        /// BD2.db. The cast holds only for SQLite connections.
        /// </summary>
        private static string Bd(IDbConnection p_conexion) => Path.GetFileName(((SqliteConnection)p_conexion).DataSource);

        [Fact]
        public void LaConexionDeLaPeticionSeAbreEnLaBdDeSuSid()
        {
            // The database credentials are taken from the sid of each request, supplied through
            // the registered IProveedorDeSid.
            IServiceCollection v_servicios = entorno.Servicios<ProveedorDeConexion>(o => o.UsaCredenciales<ProveedorDeCredencialesBDDeSid, ICredencialesBD>());
            v_servicios.AddSingleton<IProveedorDeSid, ProveedorDeSidDeCabecera>();
            using ServiceProvider v_proveedor = v_servicios.BuildServiceProvider();

            // Each sid names its database in the SPYBD entry. The two cases put the entries in
            // opposite order, and each must open the file its own entry names.
            foreach ((string v_cadena, string v_bd) in new[] { ("SPYBD=pepe/secreto@BD2;IDIOMA=es", entorno.Bd2), ("IDIOMA=es;SPYBD=pepe/secreto@BD1", entorno.Bd1) })
            {
                // The request is set up before the scope is created, and the connection resolved
                // from that scope comes back already open.
                Entorno.Peticion(v_proveedor, Sid.Crea(v_cadena, Entorno.Llave));
                using IServiceScope v_ambito = v_proveedor.CreateScope();
                IDbConnection v_conexion = v_ambito.ServiceProvider.GetRequiredService<IDbConnection>();
                Assert.Equal(ConnectionState.Open, v_conexion.State);
                Assert.Equal(Path.GetFileName(v_bd), Bd(v_conexion));
            }

            // Three sids that must be refused: an unknown database BD9, credentials without a
            // password, and a sid made with a key other than Entorno.Llave.
            foreach (string v_sid in new[] { Sid.Crea("SPYBD=pepe/secreto@BD9", Entorno.Llave), Sid.Crea("SPYBD=pepe@BD1", Entorno.Llave), Sid.Crea("SPYBD=pepe/secreto@BD1", "otra llave") })
            {
                Entorno.Peticion(v_proveedor, v_sid);
                using IServiceScope v_ambito = v_proveedor.CreateScope();
                // A refusal surfaces when IDbConnection is resolved, as
                // UnauthorizedAccessException.
                Assert.Throws<UnauthorizedAccessException>(() => v_ambito.ServiceProvider.GetRequiredService<IDbConnection>());
            }
        }

        [Fact]
        public void LasCredencialesImpersonadasVienenDeLaConfiguracion()
        {
            using ServiceProvider v_proveedor = entorno.Servicios<ProveedorDeConexion>(o => o.UsaCredenciales<ProveedorDeCredencialesBDImpersonadas, ICredencialesBD>(), "pepe/secreto@BD2").BuildServiceProvider();
            // Here the credentials come from the configuration string pepe/secreto@BD2 given to
            // Servicios, so a request made without a sid still opens BD2.
            Entorno.Peticion(v_proveedor);

            using IServiceScope v_ambito = v_proveedor.CreateScope();
            Assert.Equal(Path.GetFileName(entorno.Bd2), Bd(v_ambito.ServiceProvider.GetRequiredService<IDbConnection>()));
        }

        [Fact]
        public void LaCuentaSuplantadoraSustituyeAlUsuarioImpersonado()
        {
            // The impersonated credentials pepe/secreto on BD1 are the base. The options map a
            // database name to the account that stands in for its users.
            ProveedorDeCredencialesBDImpersonadas v_base = new ProveedorDeCredencialesBDImpersonadas(Options.Create(new OpcionesDeCredencialesBDImpersonadas { Uid = "pepe/secreto@BD1" }));
            OpcionesDeCredencialesBDSuplantadas v_opciones = new OpcionesDeCredencialesBDSuplantadas { Suplantadores = new Dictionary<string, string> { ["BD1"] = "suplantador/clave@BD2" } };

            // With BD1 mapped, the result logs in as suplantador/clave on BD2 and carries
            // pepe/secreto as the impersonated user.
            ICredencialesBDSuplantadas v_credenciales = new ProveedorDeCredencialesBDSuplantadas(v_base, Options.Create(v_opciones)).DameCredencialesBD();

            Assert.Equal(("suplantador", "clave", "BD2", "pepe", "secreto"), (v_credenciales.Usuario, v_credenciales.Password, v_credenciales.BaseDeDatos, v_credenciales.UsuarioSuplantado, v_credenciales.PasswordSuplantado));
            // With no entry for BD1, the base credentials pass through unchanged and there is no
            // impersonated user.
            v_opciones.Suplantadores = new Dictionary<string, string>();
            v_credenciales = new ProveedorDeCredencialesBDSuplantadas(v_base, Options.Create(v_opciones)).DameCredencialesBD();
            Assert.Equal(("pepe", "BD1", null), (v_credenciales.Usuario, v_credenciales.BaseDeDatos, v_credenciales.UsuarioSuplantado));
            // An entry not in user/password@database form makes DameCredencialesBD throw
            // UnauthorizedAccessException.
            v_opciones.Suplantadores = new Dictionary<string, string> { ["BD1"] = "mal formada" };
            Assert.Throws<UnauthorizedAccessException>(() => new ProveedorDeCredencialesBDSuplantadas(v_base, Options.Create(v_opciones)).DameCredencialesBD());
        }

        /// <summary>
        /// The impersonating account opens the connection and the impersonated user's password is
        /// checked afterwards. With secreto the connection stays open. With any other password,
        /// resolving fails with a message naming the user, the account and the database.
        /// </summary>
        [Theory]
        [InlineData("secreto", null)]
        [InlineData("otra", "Usuario o contraseña incorrectos. (USRNOM-1, pepe en suplantador@BD1)")]
        public void LaValidacionDiferidaCompruebaLaPasswordDelUsuarioImpersonado(string p_password, string p_error)
        {
            IServiceCollection v_servicios = entorno.Servicios<ProveedorDeConexionDeValidacionDiferida>(o => o
                .UsaCredenciales<ProveedorDeCredencialesBDImpersonadas, ICredencialesBD>()
                .UsaCredenciales<ProveedorDeCredencialesBDSuplantadas, ICredencialesBDSuplantadas>(), $"pepe/{p_password}@BD1");
            v_servicios.Configure<OpcionesDeCredencialesBDSuplantadas>(o => o.Suplantadores = new Dictionary<string, string> { ["BD1"] = "suplantador/clave@BD1" });
            using ServiceProvider v_proveedor = v_servicios.BuildServiceProvider();
            Entorno.Peticion(v_proveedor);
            using IServiceScope v_ambito = v_proveedor.CreateScope();

            if (p_error == null)
                Assert.Equal(ConnectionState.Open, v_ambito.ServiceProvider.GetRequiredService<IDbConnection>().State);
            else
            {
                Assert.Equal(p_error, Assert.Throws<UnauthorizedAccessException>(() => v_ambito.ServiceProvider.GetRequiredService<IDbConnection>()).Message);
                // After a failed check, the last connection the SQLite builder made is left
                // closed.
                Assert.Equal(ConnectionState.Closed, ConstructorDeConexionSqlite.Ultima.State);
            }
        }

        [Fact]
        public void LosConstructoresOracleLleganHastaElDriver()
        {
            // The OraManagedDA entry carries a full data source descriptor under the alias ORA1.
            OpcionesDeBd v_opciones = new OpcionesDeBd { Permitidas = new() { ["ORA1"] = new() { Controlador = "OraManagedDA", OrigenDeDatos = "(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=localhost)(PORT=1521))(CONNECT_DATA=(SERVICE_NAME=ORA1)))" } } };
            ConstructorDeCadenaConexionOracleManagedDA v_constructor = new ConstructorDeCadenaConexionOracleManagedDA(Options.Create(v_opciones));

            string v_cadena = v_constructor.CreaCadenaConexion(new CredencialesBD { Usuario = "pepe", Password = "secreto", BaseDeDatos = "ORA1" });

            // Keys are compared without regard to case; the whole string is upper-cased, then pepe
            // and secreto are restored so the values still match exactly.
            Assert.Equal("USER ID=pepe;PASSWORD=secreto;DATA SOURCE=ORA1", v_cadena.ToUpperInvariant().Replace("PEPE", "pepe").Replace("SECRETO", "secreto"));
            // Building the string also registers the descriptor as an Oracle data source alias, so
            // Data Source=ORA1 resolves through OracleConfiguration.
            Assert.Equal(v_opciones.Permitidas["ORA1"].OrigenDeDatos, OracleConfiguration.OracleDataSources["ORA1"]);
            // Without a password no string is built, and null comes back.
            Assert.Null(v_constructor.CreaCadenaConexion(new CredencialesBD { Usuario = "pepe" }));
            // The connection is only created, never opened, so no Oracle server is needed.
            Assert.IsType<OracleConnection>(new ConstructorDeConexionOracleManagedDA().CreaConexion(v_cadena));
        }

        [Fact]
        public void LaUnidadDeTrabajoValidaLoHechoYDescartaAnteUnaExcepcion()
        {
            using ServiceProvider v_proveedor = entorno.Servicios<ProveedorDeConexion>(o => o.UsaCredenciales<ProveedorDeCredencialesBDImpersonadas, ICredencialesBD>(), "pepe/secreto@BD2").BuildServiceProvider();
            Entorno.Peticion(v_proveedor);
            using IServiceScope v_ambito = v_proveedor.CreateScope();
            // ActivatorUtilities gives the use case the scope's IUnidadDeTrabajo, the same unit
            // the test inspects at the end.
            CasoDeNotas v_caso = ActivatorUtilities.CreateInstance<CasoDeNotas>(v_ambito.ServiceProvider);

            v_caso.Anota("valida", false);
            Assert.Throws<InvalidOperationException>(() => v_caso.Anota("descarta", true));

            // Only the first note is left in BD2. The failing call's insert was rolled back, while
            // its exception still reached the caller.
            Assert.Equal("valida", Entorno.Ejecuta(entorno.Bd2, "SELECT group_concat(TEXTO) FROM NOTAS"));
            // Once a call has ended, the unit holds no transaction.
            Assert.Null(v_ambito.ServiceProvider.GetRequiredService<IUnidadDeTrabajo>().Transaccion);
        }

        [Fact]
        public void LaUnidadDeTrabajoEFGuardaAlValidarYNadaAlDescartar()
        {
            // A fresh file for each run keeps rows from earlier runs out of the check.
            string v_bd = Path.Combine(Path.GetTempPath(), $"dalrazo-{Guid.NewGuid():N}.db");
            using ServiceProvider v_proveedor = new ServiceCollection()
                .AddDbContext<ContextoDeNotas>(o => o.UseSqlite("Data Source=" + v_bd))
                .AddScoped<DbContext>(s => s.GetRequiredService<ContextoDeNotas>())
                .AddScoped<IUnidadDeTrabajo, UnidadDeTrabajoEF>()
                .BuildServiceProvider();
            using IServiceScope v_ambito = v_proveedor.CreateScope();
            ContextoDeNotas v_contexto = v_ambito.ServiceProvider.GetRequiredService<ContextoDeNotas>();
            // EnsureCreated makes the Notas table from the model, because this database is not one
            // of the fixture's.
            v_contexto.Database.EnsureCreated();
            IUnidadDeTrabajo v_unidad = v_ambito.ServiceProvider.GetRequiredService<IUnidadDeTrabajo>();

            // The lambda only adds the entity and never calls SaveChanges; the row reaching the
            // file shows that the unit saves when the call ends normally.
            v_unidad.Ejecuta(() => v_contexto.Notas.Add(new Nota { Texto = "valida" }));
            Assert.Null(v_unidad.Transaccion);
            // SaveChanges runs inside this call, yet the row is missing afterwards, so the unit
            // discards what was saved when the call throws.
            Assert.Throws<InvalidOperationException>(() => v_unidad.Ejecuta(() =>
            {
                v_contexto.Notas.Add(new Nota { Texto = "descarta" });
                v_contexto.SaveChanges();
                throw new InvalidOperationException();
            }));

            Assert.Equal("valida", Entorno.Ejecuta(v_bd, "SELECT group_concat(Texto) FROM Notas"));
            // Pooled SQLite connections keep the file open; clearing the pools lets the file be
            // deleted.
            SqliteConnection.ClearAllPools();
            File.Delete(v_bd);
        }

        [Fact]
        public void ElContextoOracleUsaLaConexionDelAmbito()
        {
            // A scoped Oracle connection that is never opened.
            IServiceCollection v_servicios = new ServiceCollection().AddScoped<IDbConnection>(_ => new OracleConnection("User Id=pepe;Password=secreto;Data Source=ORA1"));
            v_servicios.IncluyeContextoOracle<ContextoDeNotas>();
            using ServiceProvider v_proveedor = v_servicios.BuildServiceProvider();
            using IServiceScope v_ambito = v_proveedor.CreateScope();

            // The asserts show that IncluyeContextoOracle exposes ContextoDeNotas as DbContext. It
            // is the same instance within a scope and uses the Oracle provider over the scope's
            // IDbConnection.
            DbContext v_contexto = v_ambito.ServiceProvider.GetRequiredService<DbContext>();

            Assert.Same(v_ambito.ServiceProvider.GetRequiredService<ContextoDeNotas>(), v_contexto);
            Assert.Equal("Oracle.EntityFrameworkCore", v_contexto.Database.ProviderName);
            Assert.Same(v_ambito.ServiceProvider.GetRequiredService<IDbConnection>(), v_contexto.Database.GetDbConnection());
        }
    }
}
