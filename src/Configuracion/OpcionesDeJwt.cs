using System;
using System.Text;

using Microsoft.IdentityModel.Tokens;

namespace Dalrazo.ComunesApi.Configuracion {
/// <summary>Dalrazo.Api: Configuración de la codificación de Web Tokens de JSON</summary>
public class OpcionesDeJwt{ 

#region Miembros
/// <summary>Dalrazo.Api: La entidad que origina la firma de los token</summary>
public string Emisor { get; set; } = null;
/// <summary>Dalrazo.Api: Idoneidad de la comunidad a aceptar en los tokens</summary>
public string Audiencia { get; set; } = null;
/// <summary>Dalrazo.Api: Llave secreta para descifrar los tokens cuyo emisor es este</summary>
public string Llave { get; set; } = null;
/// <summary>Dalrazo.Api: Tiempo de validez de los tokens de acceso emitidos</summary>
public TimeSpan TiempoDeVidaDelTokenDeAcceso { get; set; } = new TimeSpan();
/// <summary>
/// The lifetimes default to zero when configuration omits them.
/// </summary>
public TimeSpan TiempoDeVidaDelTokenDeRefresco { get; set; } = new TimeSpan();
/// <summary>
/// Issuer and audience are validated only when set. The signing key is Llave in UTF-8, so a null
/// Llave makes DameParametrosDeValidacion throw.
/// </summary>
public TimeSpan TiempoDeVidaDelTokenDeCambioDePassword { get; set; } = new TimeSpan();
#endregion

#region Propiedades calculadas
/// <summary>Dalrazo.Api: El conjunto de parámetros necesarios para generar la validación de un token en esta API</summary>
public virtual TokenValidationParameters DameParametrosDeValidacion() => new TokenValidationParameters(){
  ValidateIssuerSigningKey = true,
  IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Llave)),
  ValidateIssuer = !string.IsNullOrEmpty(Emisor),
  ValidIssuer = Emisor,
  ValidateAudience = !string.IsNullOrEmpty(Audiencia),
  ValidAudience = Audiencia,
  ValidateLifetime = true
};
#endregion
}
}
