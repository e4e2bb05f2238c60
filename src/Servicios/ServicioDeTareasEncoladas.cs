using System;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dalrazo.ComunesApi.Configuracion;
using Dalrazo.ComunesApi.Excepciones;
using Dalrazo.ComunesApi.Modelos;

namespace Dalrazo.ComunesApi.Servicios {
  /// <summary> Implementación de <see cref="IServicioDeTareas"/> que encola las tareas. </summary>
  /// <typeparam name="TOpciones">La clase de las opciones concretas a utilizar para la configuración del canal.</typeparam>
  public abstract class ServicioDeTareasEncoladas<TOpciones> : BackgroundService, IServicioDeTareas where TOpciones : OpcionesDeServicioDeTareasEncoladas
  {
    private readonly IServiceProvider proveedorDeServicios;
    private readonly ILogger<ServicioDeTareasEncoladas<TOpciones>> logger;
    /// <summary>
    /// Each entry pairs the user captured when the task was queued with its work, because the
    /// worker runs after the request has ended and has no HttpContext of its own.
    /// </summary>
    private readonly Channel<(ClaimsPrincipal, Func<ClaimsPrincipal, CancellationToken, ValueTask>)> canal;
    private readonly IHttpContextAccessor contextAccesor;


    /// <summary> Inicializa el servicio a partir de <see cref="OpcionesDeServicioDeTareasEncoladasIlimitadas"/> </summary>
    /// <param name="p_opciones">Las opciones que hacen referencia a que tipo de canal se va a utilizar. </param>
    /// <param name="p_proveedorDeServicios">El proveedor de servicio que implementa <see cref="IServiceProvider"/>, se utiliza para poder inyectar los servicios</param>
    /// <param name="p_contextAccesor">El accesor al contexto de ejecución (<inheritdoc cref="IHttpContextAccessor"/>)</param>
    /// <param name="p_logger">El logger (<inheritdoc cref="ILogger"/>)</param>
    /// <exception cref="NoSeRecononoceElTipoDeCanal">Si el parámetro <paramref name="p_opciones"/> no permite definir el <inheritdoc cref="Channel"/></exception>
    public ServicioDeTareasEncoladas(IOptions<TOpciones> p_opciones, IServiceProvider p_proveedorDeServicios, IHttpContextAccessor p_contextAccesor,
      ILogger<ServicioDeTareasEncoladas<TOpciones>> p_logger)
    {
      contextAccesor = p_contextAccesor;
      proveedorDeServicios = p_proveedorDeServicios;
      logger = p_logger;
      // An abstract method is called from the constructor, so an override runs before the derived
      // class's constructor body and can rely only on the options passed to it.
      canal = InicializaCanal(p_opciones.Value);
    }

    /// <summary> Inicializa el canal a partir de las opciones para el tipo concreto de canal a utilizar. </summary>
    /// <param name="p_opciones">Las opciones para el tipo de canal correspondiente.</param>
    /// <exception cref="NoSeRecononoceElTipoDeCanal">Si el parámetro <paramref name="p_opciones"/> no permite definir el <inheritdoc cref="Channel"/></exception>
    /// <returns>La representación del canal <inheritdoc cref="Channel"/></returns>
    protected abstract Channel<(ClaimsPrincipal, Func<ClaimsPrincipal, CancellationToken, ValueTask>)> InicializaCanal(TOpciones p_opciones);

    /// <inheritdoc />
    public Tarea<D, R> EjecutaTarea<D, R>(string p_descripcion, D p_datos, Delegate p_delegado, IServicioDeTareas.Guardado p_guardado)
    {
      // Only a return type assignable to ValueTask<R> passes. The worker later casts the
      // delegate's result to ValueTask<R> and depends on this check.
      if (!p_delegado.Method.ReturnType.IsAssignableTo(typeof(ValueTask<R>)))
      {
        throw new ArgumentException("El delegado debe devolver un objecto de tipo ValueTask o tipo ValueTask<" + typeof(R).Name + ">", nameof(p_delegado));
      }
      // At least one CancellationToken parameter is required. The worker fills every such
      // parameter with the service's stopping token.
      if (!p_delegado.Method.GetParameters().Any(p => p.ParameterType.IsAssignableTo(typeof(CancellationToken))))
      {
        throw new ArgumentException("El delegado debe tener un parámetro de entrada de tipo CancellationToken", nameof(p_delegado));
      }

      using IServiceScope v_scope = proveedorDeServicios.CreateScope();
      IServiceProvider v_proveedorDeServicios = v_scope.ServiceProvider;

      // This scope and its services are disposed when the method returns, so the worker opens its
      // own scope.
      IServicioDeEstadoDeTareas v_servicioDeEstadoDeTareas = v_proveedorDeServicios.GetRequiredService<IServicioDeEstadoDeTareas>();
      // The task is created even for SinGuardado so that it gets a Cod, which the worker hands to
      // long parameters. With SinGuardado the record is then removed at once and never written
      // again.
      var v_tarea = v_servicioDeEstadoDeTareas.Crea<D, R>(p_descripcion,  p_datos,EstadoDeTarea.Pendiente, default, default, default, null);
      if (p_guardado == IServicioDeTareas.Guardado.SinGuardado)
      {
        v_servicioDeEstadoDeTareas.Borra<D, R>(v_tarea.Cod);
      }

      // The enqueue below must run within an HTTP request, because it reads the user from the
      // current HttpContext.
      Func<ClaimsPrincipal, CancellationToken, ValueTask> v_funcion = DameFuncion(v_tarea, p_delegado, p_guardado);
      //Queue the work item - because this service has no knowledge of the worker service's role in processing work items, the only
      //thing the enqueue code here knows is that the work item is a Func<Task> that can be awaited:
      if (!canal.Writer.TryWrite((contextAccesor.HttpContext.User, v_funcion)))
      {
        // TryWrite does not wait. It fails, for example, on a full bounded channel or a completed
        // writer, and the task is then marked Descartada instead of staying Pendiente. The caller
        // still receives it.
        if (p_guardado != IServicioDeTareas.Guardado.SinGuardado)
        {
          v_tarea = v_servicioDeEstadoDeTareas.Actualiza<D, R>(v_tarea.Cod, v_tarea.Descripcion, v_tarea.Datos,
            EstadoDeTarea.Descartada, default, default, default, null);
        }

        logger.LogWarning("Tarea no encolada: " + v_tarea.Descripcion);
      }

      return v_tarea;
    }

    /// <summary> Devuelve el delegado que se va a ejecutar en los 'workers'. 
    /// Establece el contexto del usuario, recupera los servicios y actualiza la tarea. 
    /// Por último llama al <paramref name="p_delegado"/> que contiene el código de ejecución de la tarea</summary>
    /// <typeparam name="D">El tipo de los datos de entrada del <paramref name="p_delegado"/></typeparam>
    /// <typeparam name="R">El tipo de los datos de salida del <paramref name="p_delegado"/></typeparam>
    /// <param name="p_tarea">La tarea que será pasada por parámetro al <paramref name="p_delegado"/></param>
    /// <param name="p_delegado">El código que normalmente es enviado por el cliente del servicio</param>
    /// <param name="p_guardado">Como tratar las tareas en el servicio de persistencia response <see cref="IServicioDeEstadoDeTareas"/></param>
    /// <returns>Un delegado que utiliza de parámetros <see cref="ClaimsPrincipal"/> y <see cref="CancellationToken"/>, de tipo <see cref="ValueTask"/></returns>
    /// <exception cref="TareaFallidaException"><see cref="TareaFallidaException"/></exception>
    /// <exception cref="TareaInterrumpidaException">Can thrown a <see cref="TareaInterrumpidaException"/></exception>
    private Func<ClaimsPrincipal, CancellationToken, ValueTask> DameFuncion<D, R>(Tarea<D, R> p_tarea, Delegate p_delegado, IServicioDeTareas.Guardado p_guardado)
    {
      // This runs on the background loop. It opens its own scope and sets, on that scope's
      // accessor, an HttpContext carrying the queued user, so services resolved here see that
      // user.
      return async (p_user, p_token) =>
      {
        using IServiceScope v_scope = proveedorDeServicios.CreateScope();
        IServiceProvider v_proveedorDeServicios = v_scope.ServiceProvider;
        IHttpContextAccessor v_contextAccessor = v_proveedorDeServicios.GetRequiredService<IHttpContextAccessor>();
        v_contextAccessor.HttpContext = new DefaultHttpContext()
        {
          User = p_user
        };
        IServicioDeEstadoDeTareas v_servicioDeEstadoDeTareas = v_proveedorDeServicios.GetRequiredService<IServicioDeEstadoDeTareas>();

        try
        {
          if (p_guardado != IServicioDeTareas.Guardado.SinGuardado)
          {
            p_tarea = v_servicioDeEstadoDeTareas.Actualiza<D, R>(p_tarea.Cod,
              p_tarea.Descripcion, p_tarea.Datos, EstadoDeTarea.EnEjecucion, DateTime.UtcNow, default, default, null);
          }

          //Resuelve los tipos del método con GetService devolviendo los servicios guardados en el contenedor de DI y pasándole el token y la tarea
          object[] v_parametros = p_delegado.Method.GetParameters().Select(p =>
          {
            // Parameters are bound by type in this order: CancellationToken gets the stopping
            // token, long gets the task's Cod, and anything else comes from the scope, or null if
            // it is not registered. The task data itself is not passed.
            if (p.ParameterType.IsAssignableTo(typeof(CancellationToken)))
              return p_token;
            else if (p.ParameterType.IsAssignableTo(typeof(long)))
              return p_tarea.Cod;
            else
              return v_proveedorDeServicios.GetService(p.ParameterType);
          }).ToArray();
          // DynamicInvoke wraps an exception thrown before the delegate's first await in
          // TargetInvocationException, so it lands in the general catch rather than the typed
          // ones. Exceptions from the awaited ValueTask arrive unwrapped.
          var v_delegado = p_delegado.DynamicInvoke(v_parametros);
          //Aunque pueda parecer paradójico es el camino más fiable y limpio
          R v_resultado = await (ValueTask<R>)v_delegado;

          if (p_guardado != IServicioDeTareas.Guardado.SinGuardado)
          {
            p_tarea = v_servicioDeEstadoDeTareas.Actualiza<D, R>(p_tarea.Cod, p_tarea.Descripcion, p_tarea.Datos,
              EstadoDeTarea.Finalizada, p_tarea.Fecha_inicio, DateTime.UtcNow, v_resultado, null);
          }

          // GuardadoHastaFinalizarCorrectamente removes the record only on success. Failed or
          // interrupted tasks stay stored.
          if (p_guardado == IServicioDeTareas.Guardado.GuardadoHastaFinalizarCorrectamente)
          {
            v_servicioDeEstadoDeTareas.Borra<D, R>(p_tarea.Cod);
          }

          logger.LogInformation($"Tarea '{p_tarea.Descripcion}' finalizada: '{p_tarea.Resultado}'");
        }
        catch (TareaInterrumpidaException v_ex)
        {
          logger.LogError(v_ex, "Tarea '" + p_tarea.Descripcion + "' interrumpida");
          if (p_guardado != IServicioDeTareas.Guardado.SinGuardado)
          {
            // An interrupted task goes back to Pendiente with no end date. It keeps its start date
            // and any partial result.
            p_tarea = v_servicioDeEstadoDeTareas.Actualiza<D, R>(p_tarea.Cod, p_tarea.Descripcion,
              p_tarea.Datos, EstadoDeTarea.Pendiente, p_tarea.Fecha_inicio, default, v_ex is TareaInterrumpidaException<R> v_exParcial ? v_exParcial.ResultadoParcial : default, null);
          }

          throw;
        }
        catch (TareaFallidaException v_ex)
        {
          

          logger.LogError(v_ex, "Tarea '" + p_tarea.Descripcion + "' fallida");
          if (p_guardado != IServicioDeTareas.Guardado.SinGuardado)
          {
            p_tarea = v_servicioDeEstadoDeTareas.Actualiza<D, R>(p_tarea.Cod, p_tarea.Descripcion, p_tarea.Datos,
              EstadoDeTarea.Fallida, p_tarea.Fecha_inicio, DateTime.UtcNow,
              v_ex is TareaFallidaException<R> v_exParcial ? v_exParcial.ResultadoParcial : default,
              new ErrorDeTarea() { Mensaje = v_ex.Message, Codigo = v_ex.CodigoDeError, Detalle = v_ex.StackTrace });
          }

          throw;
        }
        catch (Exception v_ex)
        {
          logger.LogError(v_ex, "Tarea '" + p_tarea.Descripcion + "' fallida");
          if (p_guardado != IServicioDeTareas.Guardado.SinGuardado)
          {
            // Unexpected exceptions are stored with the ErrorInesperado code and no partial
            // result.
            p_tarea = v_servicioDeEstadoDeTareas.Actualiza<D, R>(p_tarea.Cod, p_tarea.Descripcion, p_tarea.Datos,
              EstadoDeTarea.Fallida, p_tarea.Fecha_inicio, DateTime.UtcNow, default, new ErrorDeTarea() { Mensaje = v_ex.Message, Codigo = TareaFallidaException.ErrorInesperado, Detalle = v_ex.StackTrace });
          }

          throw;
        }
        finally
        {
          // This runs after every outcome, including a rethrow, so GuardadoHastaFinalizar removes
          // the record whether the task finished, failed or was interrupted.
          if (p_guardado == IServicioDeTareas.Guardado.GuardadoHastaFinalizar)
          {
            v_servicioDeEstadoDeTareas.Borra<D, R>(p_tarea.Cod);
          }
        }
      };
    }

    /// <inheritdoc />
    protected override async Task ExecuteAsync(CancellationToken p_tokenDeCancelacion)
    {
      // Tasks are read and run one at a time, so a long task delays every task queued behind it.
      // Cancelling the stopping token ends the loop.
      await foreach (var v_tarea in canal.Reader.ReadAllAsync(p_tokenDeCancelacion))
      {
        try
        {
          // The task's own function has already recorded the exception. Catching it here keeps one
          // failing task from ending the loop and stopping the service.
          await v_tarea.Item2.Invoke(v_tarea.Item1, p_tokenDeCancelacion);
        }
        catch (Exception e)
        {
          logger.LogError(e, "An unhandled exception occured");
        }
      }
    }
  }
}
