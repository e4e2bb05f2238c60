/*
 * Creates HS256-signed JWTs from a key string, a lifetime and claim pairs, and validates them,
 * giving back the principal or null. ValidaToken accepts a token only when the handler validates
 * it and ValidaAlgoritmo confirms its header algorithm; TokenHaCaducado reads the exp claim
 * through DeterminaExpiracionDelToken.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using Dalrazo.ComunesApi.Atributos;

namespace Dalrazo.ComunesApi.Servicios
{
	[Servicio(typeof(IServicioDeTokensBase), Microsoft.Extensions.DependencyInjection.ServiceLifetime.Scoped)]
	public class ServicioDeTokensBase : IServicioDeTokensBase
	{
		/// <summary>
		/// Runs after the handler's own checks, so a token signed with any other algorithm is
		/// refused even if the validation parameters allow it; the name match ignores case.
		/// </summary>
		protected virtual bool ValidaAlgoritmo(SecurityToken p_token)
		=> (p_token is JwtSecurityToken v_jwtToken) && v_jwtToken.Header.Alg.Equals(SecurityAlgorithms.HmacSha256, StringComparison.InvariantCultureIgnoreCase);

		[Obsolete("Utiliza TokenHaCaducado para saber si un token está caducado.")]
		public virtual DateTime DeterminaExpiracionDelToken(ClaimsPrincipal p_token)
		{
			// exp is whole seconds since the Unix epoch, e.g. 3600 gives one hour after it; a
			// missing claim makes long.Parse throw.
			var v_expiracion = long.Parse(p_token.FindFirstValue(JwtRegisteredClaimNames.Exp));
			return DateTime.UnixEpoch.AddSeconds(v_expiracion);
		}

		public virtual string GeneraToken(string p_llave, TimeSpan p_tiempoDeVida, params (string tipo, string valor)[] p_reivindicaciones)
		{
			var v_gestorDeTokens = new JwtSecurityTokenHandler();
			// The signing key is the UTF-8 bytes of the string.
			var v_llave = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(p_llave));
			var v_credencialesDeFirma = new SigningCredentials(key: v_llave, algorithm: SecurityAlgorithms.HmacSha256);

			var v_reivindicaciones = p_reivindicaciones.Select(p_reivindicacion => new Claim(p_reivindicacion.tipo, p_reivindicacion.valor));

			var v_descriptorDelToken = new SecurityTokenDescriptor
			{
				Subject = new ClaimsIdentity(v_reivindicaciones),
				Expires = DateTime.UtcNow.Add(p_tiempoDeVida),
				SigningCredentials = v_credencialesDeFirma
			};

			var v_token = v_gestorDeTokens.CreateToken(v_descriptorDelToken);
			string v_tokenSerializado = v_gestorDeTokens.WriteToken(v_token);

			return v_tokenSerializado;
		}

		public virtual bool TokenHaCaducado(ClaimsPrincipal p_token)
		{
			DateTime v_caducidadDelToken = DeterminaExpiracionDelToken(p_token);
			// Only a moment strictly before now counts as expired.
			return v_caducidadDelToken < DateTime.UtcNow;
		}

		public virtual ClaimsPrincipal ValidaToken(string p_token, TokenValidationParameters p_parametrosDeValidacionDelToken)
		{
			var v_gestorDeTokens = new JwtSecurityTokenHandler();
			try
			{
				ClaimsPrincipal v_identidad = v_gestorDeTokens.ValidateToken(p_token, p_parametrosDeValidacionDelToken, out SecurityToken v_token);
				if (!ValidaAlgoritmo(v_token)) return null;
				return v_identidad;
			}
			catch (Exception)
			{
				// Any failure, whether malformed, badly signed or rejected by the parameters,
				// yields null instead of an exception.
				return null;
			}
		}
	}
}
