/*
 * Issues and checks three kinds of signed JWT (access, refresh and password-change), all signed
 * with the configured key through the base class's GeneraToken. An access token carries under "tr"
 * the id that its refresh token holds as jti, which lets ValidaTokenDeRefresco pair them and lets
 * RefrescaTokenDeAcceso keep that link when reissuing. Validation runs ValidaToken with parameters
 * built once in the constructor, then FiltraPorTipo refuses a token whose claim set belongs to
 * another kind.
 */
using Base62;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using Dalrazo.ComunesApi.Atributos;
using Dalrazo.ComunesApi.Configuracion;
using Dalrazo.ComunesApi.Modelos;

namespace Dalrazo.ComunesApi.Servicios
{
	[Servicio(typeof(IServicioDeTokens), Microsoft.Extensions.DependencyInjection.ServiceLifetime.Singleton)]
	public class ServicioDeTokens : ServicioDeTokensBase, IServicioDeTokens
	{
		protected internal const string TIPO_CLAIM_ID_DE_TOKEN_DE_REFRESCO = "tr";
		protected internal const string TIPO_CLAIM_ROL = "role";
		protected internal const string TIPO_CLAIM_PERMISO = "permission";

		private readonly OpcionesDeJwt opcionesJwt;
		private readonly TokenValidationParameters parametrosDeValidacion;

		public ServicioDeTokens(IOptions<OpcionesDeJwt> p_opcionesJwt)
		{
			// Without the default inbound map, incoming claim types such as "sub" and "email" keep
			// their JWT names, which the lookups by JwtRegisteredClaimNames and by the constants
			// here rely on; the map is static, so clearing it affects every
			// JwtSecurityTokenHandler in the process.
			JwtSecurityTokenHandler.DefaultInboundClaimTypeMap.Clear(); // Para cumplir con el "standard" por el que los formatos intermedios (CLAIMS), deben mantenerse fieles a sus nombres originales en inglés.
			opcionesJwt = p_opcionesJwt.Value;
			parametrosDeValidacion = opcionesJwt.DameParametrosDeValidacion();
		}

		public virtual string GeneraTokenDeAcceso(string p_idDelTokenDeRefresco, string p_modulo, IdUsuario p_idUsuario, params string[] p_roles)
			=> GeneraTokenDeAcceso(p_idDelTokenDeRefresco, p_modulo, p_idUsuario, p_roles, Enumerable.Empty<string>());

		public virtual string GeneraTokenDeAcceso(string p_idDelTokenDeRefresco, string p_modulo, IdUsuario p_idUsuario, IEnumerable<string> p_roles, IEnumerable<string> p_permisos)
		{
			// A fresh GUID's 16 bytes in Base62 give each access token its own jti, even when it
			// is reissued from the same claims.
			string v_idDeEstaPeticion = Guid.NewGuid().ToByteArray().ToBase62();

			var v_reivindicaciones = new List<(string, string)>
			{
				("iss", opcionesJwt.Emisor),                  // Emisor del token
				("aud", p_modulo),                            // Audiencia del token
				("jti", v_idDeEstaPeticion),                  // identificador unico del token
				("sub", p_idUsuario.Hash),                    // Identificador único del usuario
				(TIPO_CLAIM_ID_DE_TOKEN_DE_REFRESCO, p_idDelTokenDeRefresco)
			};

			// Roles and permissions add one claim per value, so two roles yield two "role" claims.
			foreach (string v_rol in p_roles)
			{
				v_reivindicaciones.Add((TIPO_CLAIM_ROL, v_rol));
			}
			foreach (string v_permiso in p_permisos)
			{
				v_reivindicaciones.Add((TIPO_CLAIM_PERMISO, v_permiso));
			}

			return GeneraToken(opcionesJwt.Llave, opcionesJwt.TiempoDeVidaDelTokenDeAcceso, v_reivindicaciones.ToArray());
		}

		public virtual string GeneraTokenDeRefresco(string p_idDelTokenDeRefresco, string p_modulo, IdUsuario p_idUsuario)
		{
			// The jti is the caller's id rather than a new GUID, so it matches the "tr" claim of
			// access tokens issued with that same id; no roles or permissions are carried.
			return GeneraToken(opcionesJwt.Llave, opcionesJwt.TiempoDeVidaDelTokenDeRefresco,
				("iss", opcionesJwt.Emisor),                  // Emisor del token
				("aud", p_modulo),                            // Audiencia del token
				("jti", p_idDelTokenDeRefresco),              // identificador unico del token
				("sub", p_idUsuario.Hash)                     // Identificador único del usuario
			);
		}

		public virtual string RefrescaTokenDeAcceso(ClaimsPrincipal p_tokenDeAcceso)
		{
			// FindFirstValue gives null for a missing claim and the first value when a type
			// repeats, while roles and permissions are copied in full.
			string v_idDelTokenDeRefresco = p_tokenDeAcceso.FindFirstValue(TIPO_CLAIM_ID_DE_TOKEN_DE_REFRESCO);
			string v_modulo = p_tokenDeAcceso.FindFirstValue(JwtRegisteredClaimNames.Aud);
			string v_idUsuario = p_tokenDeAcceso.FindFirstValue(JwtRegisteredClaimNames.Sub);
			var v_roles = p_tokenDeAcceso.Claims.Where(c => c.Type == TIPO_CLAIM_ROL).Select(c => c.Value);
			var v_permisos = p_tokenDeAcceso.Claims.Where(c => c.Type == TIPO_CLAIM_PERMISO).Select(c => c.Value);
			// The new token keeps module, user, roles, permissions and refresh id but gets a new
			// jti and an expiry counted from now; the subject string goes back through IdUsuario's
			// explicit conversion before its Hash is written as "sub".
			return GeneraTokenDeAcceso(v_idDelTokenDeRefresco, v_modulo, (IdUsuario)v_idUsuario, v_roles, v_permisos);
		}

		public virtual bool ValidaTokenDeRefresco(ClaimsPrincipal p_tokenDeAcceso, ClaimsPrincipal p_tokenDeRefresco)
		{
			string v_idDelTokenDeRefrescoDesdeTokenDeAcceso = p_tokenDeRefresco.FindFirstValue(JwtRegisteredClaimNames.Jti);
			string v_idDelTokenDeRefrescoDesdeClaims = p_tokenDeAcceso.FindFirstValue(TIPO_CLAIM_ID_DE_TOKEN_DE_REFRESCO);
			// True when the refresh token's jti equals the access token's "tr" claim.
			return v_idDelTokenDeRefrescoDesdeTokenDeAcceso == v_idDelTokenDeRefrescoDesdeClaims;
		}

		public virtual string GeneraTokenDeCambioDePassword(string p_modulo, Email p_email)
		{
			string v_idDeEstaPeticion = Guid.NewGuid().ToByteArray().ToBase62();
			// Only "email" identifies the user here, with no "sub" or "tr", which is the claim set
			// FiltraPorTipo requires of this kind.
			return GeneraToken(opcionesJwt.Llave, opcionesJwt.TiempoDeVidaDelTokenDeCambioDePassword,
				("iss", opcionesJwt.Emisor),                  // Emisor del token
				("aud", p_modulo),                            // Audiencia del token
				("jti", v_idDeEstaPeticion),                  // identificador unico del token
				("email", p_email.ToString())                 // Email del usuario
			);
		}

		public virtual ClaimsPrincipal ValidaTokenDeAcceso(string p_token)
			=> FiltraPorTipo(ValidaToken(p_token, parametrosDeValidacion), true, true, false);

		public virtual ClaimsPrincipal ValidaTokenDeRefresco(string p_token)
			=> FiltraPorTipo(ValidaToken(p_token, parametrosDeValidacion), false, true, false);

		public ClaimsPrincipal ValidaTokenDeCambioDePassword(string p_token)
			=> FiltraPorTipo(ValidaToken(p_token, parametrosDeValidacion), false, false, true);

		// Cada tipo de token se distingue por las reivindicaciones con las que se genera.
		private static ClaimsPrincipal FiltraPorTipo(ClaimsPrincipal p_identidad, bool p_conIdDeRefresco, bool p_conSujeto, bool p_conEmail)
		{
			// A null from a failed ValidaToken passes straight through.
			if (p_identidad == null) return null;
			// Each flag must match presence exactly: an unwanted claim fails just as a missing
			// required one does.
			if (p_identidad.HasClaim(c => c.Type == TIPO_CLAIM_ID_DE_TOKEN_DE_REFRESCO) != p_conIdDeRefresco) return null;
			if (p_identidad.HasClaim(c => c.Type == JwtRegisteredClaimNames.Sub) != p_conSujeto) return null;
			if (p_identidad.HasClaim(c => c.Type == JwtRegisteredClaimNames.Email) != p_conEmail) return null;
			return p_identidad;
		}
	}
}
