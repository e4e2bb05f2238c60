/*
 * Keeps the state of a Tarea in the SPyApi tasks endpoint. It creates a Tarea with POST, changes
 * it with PUT, removes it with DELETE and reads it with GET, always under the base URL for
 * ProveedorDeUrlsSpyApi.Api.Tareas followed by "tareas/". Every request goes through
 * IServicioDePeticionesSpyApi with no extra headers. Crea and DameFicha deserialize responses with
 * the MVC JSON options, while Actualiza and Borra use DameFicha to return a record, so each of
 * them costs two requests.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Dalrazo.ComunesApi.Configuracion;
using Dalrazo.ComunesApi.Modelos;

namespace Dalrazo.ComunesApi.Servicios {
  /// <summary> Implementación de <see cref="IServicioDeEstadoDeTareas"/> que utiliza la API de SPyApi. </summary>
  public class ServicioDeEstadoDeTareasSpyApi : IServicioDeEstadoDeTareas
  {
    private readonly IServicioDePeticionesSpyApi servicioDePeticiones;
    private readonly ProveedorDeUrlsSpyApi proveedorDeUrlsSpyApi;
    private readonly JsonSerializerOptions opcionesJson;

    /// <inheritdoc/>
    public ServicioDeEstadoDeTareasSpyApi(IServicioDePeticionesSpyApi p_servicioDePeticionesSpyApi
      , ProveedorDeUrlsSpyApi p_proveedorDeUrlsSpyApi
      , IOptions<JsonOptions> p_opcionesJson
    )
    {
      servicioDePeticiones = p_servicioDePeticionesSpyApi;
      proveedorDeUrlsSpyApi = p_proveedorDeUrlsSpyApi;
      // These are the serializer options configured for MVC controllers, so task bodies read here
      // follow the same naming and converter rules as the API's own responses.
      opcionesJson = p_opcionesJson.Value.JsonSerializerOptions;
    }

    /// <inheritdoc />
    public Tarea<D, R> Actualiza<D, R>(long p_tarea_cod, string p_descripcion, D p_datos, EstadoDeTarea p_estado, DateTime? p_fecha_inicio, DateTime? p_fecha_fin, R p_resultado, ErrorDeTarea p_error)
    {
      // For a base of "base/" and code 42 the URL becomes "base/tareas/42/"; DameFicha builds the
      // same path without the trailing slash.
      string v_url = $"{proveedorDeUrlsSpyApi.DameUrl(ProveedorDeUrlsSpyApi.Api.Tareas)}tareas/{p_tarea_cod}/";
      // The anonymous body goes through the object overload without opcionesJson, so it is
      // serialized with System.Text.Json defaults, keeping these property names as written; the
      // response text is discarded.
      servicioDePeticiones.EnviaPeticion(HttpMethod.Put.ToString(), v_url, new
      {
        Descripcion = p_descripcion
        , Datos = p_datos
        , Estado = p_estado
        , Fecha_inicio = p_fecha_inicio
        , Fecha_fin = p_fecha_fin
        , Resultado = p_resultado
        , Error = p_error
      }, new Dictionary<string, string>());
      // The server's reply to PUT is not used, so the task is fetched again to return its stored
      // state.
      return DameFicha<D, R>(p_tarea_cod);
    }

    /// <inheritdoc />
    public Tarea<D, R> Borra<D, R>(long p_tarea_cod)
    {
      // The record is read before the DELETE is sent, so the caller receives the task as it was
      // just before removal.
      Tarea<D, R> v_tarea = DameFicha<D, R>(p_tarea_cod);
      string v_url = $"{proveedorDeUrlsSpyApi.DameUrl(ProveedorDeUrlsSpyApi.Api.Tareas)}tareas/{p_tarea_cod}/";
      // The empty string takes the string overload and is sent as the body unchanged.
      servicioDePeticiones.EnviaPeticion(HttpMethod.Delete.ToString(), v_url, "", new Dictionary<string, string>());
      return v_tarea;
    }

    /// <inheritdoc />
    public Tarea<D, R> Crea<D, R>(string p_descripcion, D p_datos, EstadoDeTarea p_estado, DateTime? p_fecha_inicio, DateTime? p_fecha_fin, R p_resultado, ErrorDeTarea p_error)
    {
      var v_url = $"{proveedorDeUrlsSpyApi.DameUrl(ProveedorDeUrlsSpyApi.Api.Tareas)}tareas/";
      // The created task, including the Cod that the server assigns, is deserialized from the POST
      // response using the MVC options.
      var v_tarea = servicioDePeticiones.EnviaPeticion<Tarea<D, R>>(HttpMethod.Post.ToString(), v_url, new
      {
        Descripcion = p_descripcion
        , Estado = p_estado
        , Datos = p_datos
        , Fecha_inicio = p_fecha_inicio
        , Fecha_fin = p_fecha_fin
        , Resultado = p_resultado
        , Error = p_error
      }, new Dictionary<string, string>(), null, opcionesJson);
      return v_tarea;
    }

    /// <inheritdoc />
    public Tarea<D, R> DameFicha<D, R>(long p_tarea_cod)
    {
      string v_url = $"{proveedorDeUrlsSpyApi.DameUrl(ProveedorDeUrlsSpyApi.Api.Tareas)}tareas/{p_tarea_cod}";
      Tarea<D, R> v_tarea = servicioDePeticiones.EnviaPeticion<Tarea<D, R>>(HttpMethod.Get.ToString(), v_url, "", new Dictionary<string, string>(), null, opcionesJson);
      return v_tarea;
    }

  }
}
