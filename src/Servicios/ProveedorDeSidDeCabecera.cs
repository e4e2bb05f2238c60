/*
 * Builds a Sid for the current HTTP request from the value of its "sid" header, together with the
 * duration and key read once from OpcionesDeSid at construction; a missing header, or one that
 * carries no value, is written to the trace and raised as InvalidOperationException.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Dalrazo.ComunesApi.Configuracion;
using Dalrazo.ComunesApi.Modelos;

namespace Dalrazo.ComunesApi.Servicios {
  /// <summary> Implementación de <see cref="IProveedorDeSid"/> que obtiene el <see cref="Sid"/> desde la cabecera http. </summary>
  public class ProveedorDeSidDeCabecera : IProveedorDeSid
  {
    private const string CabeceraSid = "sid";
    private readonly IHttpContextAccessor accesorAlContextoHttp;
    private readonly OpcionesDeSid opcionesDeSid;

    /// <inheritdoc/>
    public ProveedorDeSidDeCabecera(IHttpContextAccessor p_accesorAlContextoHttp, IOptions<OpcionesDeSid> p_opcionesDeSid)
    {
      accesorAlContextoHttp = p_accesorAlContextoHttp;
      opcionesDeSid = p_opcionesDeSid.Value;
    }

    /// <summary> Obtiene el <see cref="Sid"/> desde la cabecera de la petición http. </summary>
    public Sid DameSid()
    {
      HttpContext v_contextoHttp = accesorAlContextoHttp.HttpContext;
      // Header lookup in ASP.NET Core is case-insensitive, so "Sid" or "SID" also match;
      // HttpContext is dereferenced directly, so this method expects to run inside a request.
      if (!v_contextoHttp.Request.Headers.TryGetValue(CabeceraSid, out var v_cabeceraSid))
      {
        System.Diagnostics.Trace.WriteLine("Error: No hay sid en la cabecera");
        throw new InvalidOperationException("No hay sid en la cabecera");
      }

      // A header may carry several values; only the first one is used, and the rest are ignored.
      var v_sid = v_cabeceraSid.FirstOrDefault();
      if (v_sid == null)
      {
        System.Diagnostics.Trace.WriteLine("Error: No hay valores para el sid");
        throw new InvalidOperationException("No hay valores para el sid");
      }

      // The options were read in the constructor, so later changes to them do not reach this
      // instance.
      return new Sid(v_sid, opcionesDeSid.DuracionSid, opcionesDeSid.LlaveSid);
    }
  }
}
