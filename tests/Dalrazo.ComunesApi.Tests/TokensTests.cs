/*
 * Tests the token service and the permission policy provider. Each token test builds a
 * ServicioDeTokens through the Tokens helper, generates tokens, validates them back into
 * ClaimsPrincipals and checks their claims, that one kind is rejected where another is expected,
 * key and audience mismatches, refresh pairing and expiry. The last test requests policies from
 * eight threads at once and checks that every one ends up in the shared AuthorizationOptions.
 */
using System.Security.Claims;
using Dalrazo.ComunesApi.Configuracion;
using Dalrazo.ComunesApi.Modelos;
using Dalrazo.ComunesApi.Servicios;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;
using Xunit;

namespace Dalrazo.ComunesApi.Tests
{
    public class TokensTests
    {
        /// <summary>
        /// Every service gets issuer "pruebas" and audience "mod". Passing another key gives a
        /// service that cannot validate tokens signed with the default Entorno.Llave.
        /// </summary>
        private static ServicioDeTokens Tokens(string p_llave = Entorno.Llave) => new ServicioDeTokens(Options.Create(new OpcionesDeJwt
        {
            Emisor = "pruebas", Audiencia = "mod", Llave = p_llave,
            TiempoDeVidaDelTokenDeAcceso = TimeSpan.FromMinutes(5), TiempoDeVidaDelTokenDeRefresco = TimeSpan.FromHours(1), TiempoDeVidaDelTokenDeCambioDePassword = TimeSpan.FromMinutes(1)
        }));

        [Fact]
        public void LosTokensDeAccesoRefrescoYCambioDePasswordSeValidanCadaUnoComoLoQueEs()
        {
            ServicioDeTokens v_tokens = Tokens();
            string v_acceso = v_tokens.GeneraTokenDeAcceso("r1", "mod", (IdUsuario)"u1", new[] { "admin" }, new[] { "LEER" });
            string v_refresco = v_tokens.GeneraTokenDeRefresco("r1", "mod", (IdUsuario)"u1");
            string v_cambio = v_tokens.GeneraTokenDeCambioDePassword("mod", new Email("ana@dalrazo.example"));

            ClaimsPrincipal v_identidad = v_tokens.ValidaTokenDeAcceso(v_acceso);
            Assert.Equal(("u1", "admin", "LEER", "pruebas"), (v_identidad.FindFirstValue("sub"), v_identidad.FindFirstValue("role"), v_identidad.FindFirstValue("permission"), v_identidad.FindFirst("permission").Issuer));
            // The one-argument overload turns a refresh token into a principal. The two-argument
            // one checks it against the access identity: the pair matches with "r1" and fails with
            // "r2" for the same user.
            Assert.True(v_tokens.ValidaTokenDeRefresco(v_identidad, v_tokens.ValidaTokenDeRefresco(v_refresco)));
            Assert.False(v_tokens.ValidaTokenDeRefresco(v_identidad, v_tokens.ValidaTokenDeRefresco(v_tokens.GeneraTokenDeRefresco("r2", "mod", (IdUsuario)"u1"))));
            Assert.Equal("ana@dalrazo.example", v_tokens.ValidaTokenDeCambioDePassword(v_cambio).FindFirstValue("email"));

            // A token of the wrong kind yields null rather than an exception.
            Assert.Null(v_tokens.ValidaTokenDeRefresco(v_acceso));
            Assert.Null(v_tokens.ValidaTokenDeAcceso(v_refresco));
            Assert.Null(v_tokens.ValidaTokenDeAcceso(v_cambio));
            Assert.Null(v_tokens.ValidaTokenDeCambioDePassword(v_acceso));
            // A token signed under another key is rejected.
            Assert.Null(Tokens("otra-llave-de-las-pruebas-de-al-menos-32-bytes").ValidaTokenDeAcceso(v_acceso));
            // The audience "otro modulo" differs from the configured "mod", so validation returns
            // null.
            Assert.Null(v_tokens.ValidaTokenDeAcceso(v_tokens.GeneraTokenDeAcceso("r1", "otro modulo", (IdUsuario)"u1")));
        }

        [Fact]
        public void ElRefrescoConservaElUsuarioSusRolesYPermisosYLaCaducidadSeComprueba()
        {
            ServicioDeTokens v_tokens = Tokens();
            ClaimsPrincipal v_identidad = v_tokens.ValidaTokenDeAcceso(v_tokens.GeneraTokenDeAcceso("r1", "mod", (IdUsuario)"u1", new[] { "admin" }, new[] { "LEER", "ESCRIBIR" }));

            // The new access token is built only from the validated identity's claims.
            ClaimsPrincipal v_refrescada = v_tokens.ValidaTokenDeAcceso(v_tokens.RefrescaTokenDeAcceso(v_identidad));

            Assert.Equal(("u1", "r1", "admin"), (v_refrescada.FindFirstValue("sub"), v_refrescada.FindFirstValue("tr"), v_refrescada.FindFirstValue("role")));
            Assert.Equal(new[] { "LEER", "ESCRIBIR" }, v_refrescada.FindAll("permission").Select(c => c.Value));
            Assert.False(v_tokens.TokenHaCaducado(v_refrescada));
            // As a JWT exp in seconds since the Unix epoch, 1000 lies long in the past, so the
            // principal counts as expired.
            Assert.True(v_tokens.TokenHaCaducado(new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("exp", "1000") }))));
        }

        [Fact]
        public async Task LasPoliticasDePermisosPedidasALaVezSeGuardanTodas()
        {
            AuthorizationOptions v_opciones = new AuthorizationOptions();
            ProveedorDePoliticaDePermisos v_proveedor = new ProveedorDePoliticaDePermisos(Options.Create(new OpcionesDeJwt { Emisor = "pruebas" }), Options.Create(v_opciones), null);
            string[] v_permisos = Enumerable.Range(0, 20000).Select(i => "PERMISO" + i).ToArray();

            // Thread h takes indices h, h+8, h+16 and so on. For example, thread 3 gets 3, 11 and
            // 19, so each permission is requested exactly once. LongRunning gives each loop its
            // own thread, so the requests overlap.
            await Task.WhenAll(Enumerable.Range(0, 8).Select(h => Task.Factory.StartNew(() =>
            {
                for (int i = h; i < v_permisos.Length; i += 8) v_proveedor.GetPolicyAsync(v_permisos[i]).Wait();
            }, TaskCreationOptions.LongRunning)));

            // A registration lost under concurrency would make GetPolicy return null and fail
            // here.
            Assert.All(v_permisos, p => Assert.Equal(p, ((PermisoDeAutorizacion)Assert.Single(v_opciones.GetPolicy(p).Requirements)).Permisos));
        }
    }
}
