using System;
using System.Collections.Generic;
using System.Security.Claims;
using Microsoft.IdentityModel.Tokens;
using Dalrazo.ComunesApi.Modelos;

namespace Dalrazo.ComunesApi.Servicios
{
	/// <summary>Dalrazo.Api: Generación y validación de tokens JWT</summary>
	public interface IServicioDeTokensBase
	{
		[Obsolete("Utiliza TokenHaCaducado para saber si un token está caducado.")]
		DateTime DeterminaExpiracionDelToken(ClaimsPrincipal p_token);

		/// <summary>Dalrazo.Api: Genera un token firmado con la llave, con el tiempo de vida y las reivindicaciones dadas</summary>
		string GeneraToken(string p_llave, TimeSpan p_tiempoDeVida, params (string tipo, string valor)[] p_reivindicaciones);

		/// <summary>Dalrazo.Api: Indica si el token ha caducado</summary>
		bool TokenHaCaducado(ClaimsPrincipal p_token);

		/// <summary>Dalrazo.Api: Valida el token; null si no es válido</summary>
		ClaimsPrincipal ValidaToken(string p_token, TokenValidationParameters p_parametrosDeValidacionDelToken);
	}

	/// <summary>Dalrazo.Api: Tokens de acceso, de refresco y de cambio de contraseña de esta API</summary>
	public interface IServicioDeTokens : IServicioDeTokensBase
	{
		/// <summary>
		/// This overload takes roles only; use the next one when the token must also carry
		/// permissions.
		/// </summary>
		string GeneraTokenDeAcceso(string p_idDelTokenDeRefresco, string p_modulo, IdUsuario p_idUsuario, params string[] p_roles);
		string GeneraTokenDeAcceso(string p_idDelTokenDeRefresco, string p_modulo, IdUsuario p_idUsuario, IEnumerable<string> p_roles, IEnumerable<string> p_permisos);
		/// <summary>
		/// Takes the same refresh token id as GeneraTokenDeAcceso, so an access token and a refresh
		/// token can be issued as a pair.
		/// </summary>
		string GeneraTokenDeRefresco(string p_idDelTokenDeRefresco, string p_modulo, IdUsuario p_idUsuario);
		string RefrescaTokenDeAcceso(ClaimsPrincipal p_tokenDeAcceso);
		/// <summary>
		/// Takes both principals so the refresh token can be checked against the access token
		/// presented with it.
		/// </summary>
		bool ValidaTokenDeRefresco(ClaimsPrincipal p_tokenDeAcceso, ClaimsPrincipal p_tokenDeRefresco);
		string GeneraTokenDeCambioDePassword(string p_modulo, Email p_email);
		ClaimsPrincipal ValidaTokenDeAcceso(string p_token);
		ClaimsPrincipal ValidaTokenDeRefresco(string p_token);
		ClaimsPrincipal ValidaTokenDeCambioDePassword(string p_token);
	}
}
