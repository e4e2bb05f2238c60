using System;
using System.Collections.Generic;
using System.Text.Json;
using Dalrazo.ComunesApi.Modelos;

namespace Dalrazo.ComunesApi.Servicios {
  /// <summary> Ejecución de tareas en segundo plano. </summary>
  public interface IServicioDeTareas
  {
    /// <summary> Ejecuta el delegado como una tarea; el delegado recibe su <see cref="System.Threading.CancellationToken"/>, el código de la tarea y los servicios que pida. </summary>
    Tarea<D, R> EjecutaTarea<D, R>(string p_descripcion, D p_datos, Delegate p_delegado, Guardado p_guardado);

    /// <summary> Cómo se guarda la tarea en el <see cref="IServicioDeEstadoDeTareas"/>. </summary>
    public enum Guardado
    {
      /// <summary> No se guarda. </summary>
      SinGuardado,
      /// <summary> Se guarda hasta que finaliza, bien o mal. </summary>
      GuardadoHastaFinalizar,
      /// <summary> Se guarda hasta que finaliza correctamente. </summary>
      GuardadoHastaFinalizarCorrectamente
    }
  }

  /// <summary> Persistencia del estado de las tareas. </summary>
  public interface IServicioDeEstadoDeTareas
  {
    /// <summary> Crea una tarea. </summary>
    Tarea<D, R> Crea<D, R>(string p_descripcion, D p_datos, EstadoDeTarea p_estado, DateTime? p_fecha_inicio = null, DateTime? p_fecha_fin = null, R p_resultado = default, ErrorDeTarea p_error = null);

    /// <summary> Actualiza una tarea. </summary>
    Tarea<D, R> Actualiza<D, R>(long p_tarea_cod, string p_descripcion, D p_datos, EstadoDeTarea p_estado, DateTime? p_fecha_inicio, DateTime? p_fecha_fin = null, R p_resultado = default, ErrorDeTarea p_error = null);

    /// <summary> Borra una tarea y la devuelve. </summary>
    Tarea<D, R> Borra<D, R>(long p_tarea_cod);

    /// <summary> Devuelve una tarea. </summary>
    Tarea<D, R> DameFicha<D, R>(long p_tarea_cod);
  }

  /// <summary> Peticiones a las APIs de SPyApi con el token del usuario de la petición actual. </summary>
  public interface IServicioDePeticionesSpyApi
  {
    /// <summary> Envía una petición y devuelve el cuerpo de la respuesta. </summary>
    string EnviaPeticion(string p_metodo, string p_uri, string p_cuerpo, IDictionary<string, string> p_cabeceras, string p_tokenDeAccesoForzado = null);

    /// <summary> Envía una petición y devuelve la respuesta deserializada. </summary>
    R EnviaPeticion<R>(string p_metodo, string p_uri, string p_cuerpo, IDictionary<string, string> p_cabeceras, string p_tokenDeAccesoForzado = null, JsonSerializerOptions p_opciones = null);

    /// <summary> Envía una petición con el cuerpo serializado en JSON y devuelve la respuesta deserializada. </summary>
    R EnviaPeticion<R>(string p_metodo, string p_uri, object p_cuerpo, IDictionary<string, string> p_cabeceras, string p_tokenDeAccesoForzado = null, JsonSerializerOptions p_opciones = null);

    /// <summary> Envía una petición con el cuerpo serializado en JSON y devuelve el cuerpo de la respuesta. </summary>
    string EnviaPeticion(string p_metodo, string p_uri, object p_cuerpo, IDictionary<string, string> p_cabeceras, string p_tokenDeAccesoForzado = null, JsonSerializerOptions p_opciones = null);
  }
}
