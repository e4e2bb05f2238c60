/*
 * Sends JSON requests to SPyApi on behalf of the current user. Every overload ends in the string
 * EnviaPeticion, which copies the caller's headers, sets content-type to application/json and adds
 * a Bearer Authorization header before calling PeticionRest.Invoca. The token is the forced one
 * when given; otherwise IServicioDeTokens signs a new one from the claims of the current
 * HttpContext user, using the key and lifetime in OpcionesDeJwt. Object bodies are serialized and
 * typed responses deserialized with the same optional JsonSerializerOptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Dalrazo.ComunesApi.Atributos;
using Dalrazo.ComunesApi.Configuracion;
using Dalrazo.Net;

namespace Dalrazo.ComunesApi.Servicios {
  /// <summary> Implementación de <see cref="IServicioDePeticionesSpyApi"/> que <c>actualmente</c> utiliza <inheritdoc cref="PeticionRest"/>  </summary>
  [Servicio(typeof(IServicioDePeticionesSpyApi), ServiceLifetime.Singleton)]
  public class ServicioDePeticionesSpyApi : IServicioDePeticionesSpyApi
  {
    private readonly OpcionesDeJwt opcionesJwt;
    private readonly IServicioDeTokens servicioDeTokens;
    /// <summary>
    /// As a singleton this service holds the accessor rather than a user, so the user is read anew
    /// on each request.
    /// </summary>
    private readonly IHttpContextAccessor contexto;

    /// <inheritdoc />
    public ServicioDePeticionesSpyApi(IOptions<OpcionesDeJwt> p_opcionesJwt
      , IHttpContextAccessor p_contexto,
      IServicioDeTokens p_servicioDeTokens)
    {
      opcionesJwt = p_opcionesJwt.Value;
      servicioDeTokens = p_servicioDeTokens;
      contexto = p_contexto;
    }

    /// <inheritdoc />
    public string EnviaPeticion(string p_metodo, string p_uri, string p_cuerpo, IDictionary<string, string> p_cabeceras, string p_tokenDeAccesoForzado = null)
    {
      // The caller's dictionary is copied, not modified; entries with exactly these two keys are
      // overwritten, and a new token is generated only when no forced token is passed.
      return PeticionRest.Invoca(p_metodo, p_uri
          , new Dictionary<string, string>(p_cabeceras)
          {
            ["content-type"] = "application/json",
            ["Authorization"] = "Bearer " + (p_tokenDeAccesoForzado ?? GeneraTokenDeAcceso())
          }
          , p_cuerpo);
    }

    /// <inheritdoc />
    public R EnviaPeticion<R>(string p_metodo, string p_uri, string p_cuerpo, IDictionary<string, string> p_cabeceras, string p_tokenDeAccesoForzado = null, JsonSerializerOptions p_opciones = null)
    {
      var v_stringRetorno = EnviaPeticion(p_metodo, p_uri, p_cuerpo, p_cabeceras, p_tokenDeAccesoForzado);
      // With null options System.Text.Json applies its defaults, so property names must match the
      // response case-sensitively.
      return JsonSerializer.Deserialize<R>(v_stringRetorno, p_opciones);
    }

    /// <inheritdoc />
    public R EnviaPeticion<R>(string p_metodo, string p_uri, object p_cuerpo, IDictionary<string, string> p_cabeceras, string p_tokenDeAccesoForzado = null, JsonSerializerOptions p_opciones = null)
    {
      // The same options serialize the body and deserialize the reply, so one naming policy
      // applies in both directions.
      var v_stringRetorno = EnviaPeticion(p_metodo, p_uri, JsonSerializer.Serialize(p_cuerpo, p_opciones), p_cabeceras, p_tokenDeAccesoForzado);
      return JsonSerializer.Deserialize<R>(v_stringRetorno, p_opciones);
    }

    /// <inheritdoc />
    public string EnviaPeticion(string p_metodo, string p_uri, object p_cuerpo, IDictionary<string, string> p_cabeceras, string p_tokenDeAccesoForzado = null, JsonSerializerOptions p_opciones = null)
    {
      return EnviaPeticion(p_metodo, p_uri, JsonSerializer.Serialize(p_cuerpo, p_opciones), p_cabeceras, p_tokenDeAccesoForzado);
    }

    /// <summary> A partir de los <see cref="Claim"/> de la petición actual genera un nuevo token. </summary>
    private string GeneraTokenDeAcceso()
    {
      // Each claim becomes a (type, value) pair, so only those two parts reach the new token.
      var v_claims = contexto.HttpContext.User.Claims
        .Select(c => (c.Type, c.Value));

      return servicioDeTokens.GeneraToken(opcionesJwt.Llave, opcionesJwt.TiempoDeVidaDelTokenDeAcceso, v_claims.ToArray());
    }
  }
}
