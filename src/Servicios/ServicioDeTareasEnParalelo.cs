using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Dalrazo.ComunesApi.Atributos;
using Dalrazo.ComunesApi.Excepciones;
using Dalrazo.ComunesApi.Modelos;

namespace Dalrazo.ComunesApi.Servicios
{
	/// <summary>
	/// Runs delegates on the thread pool and records their state through IServicioDeEstadoDeTareas
	/// according to Guardado. As a hosted service it only captures the host's stopping token, which
	/// every task receives.
	/// </summary>
	public class ServicioDeTareasEnParalelo : BackgroundService, IServicioDeTareas
	{
		private readonly IServiceProvider proveedorDeServicios;
		private readonly ILogger<ServicioDeTareasEnParalelo> logger;
		private readonly IHttpContextAccessor contextAccesor;
		private CancellationToken tokenDeCancelacion;

		public ServicioDeTareasEnParalelo(IServiceProvider p_proveedorDeServicios, IHttpContextAccessor p_contextAccesor, ILogger<ServicioDeTareasEnParalelo> p_logger)
		{
			contextAccesor = p_contextAccesor;
			proveedorDeServicios = p_proveedorDeServicios;
			logger = p_logger;
		}

		public Tarea<TDatos, TResultado> EjecutaTarea<TDatos, TResultado>(string p_descripcion, TDatos p_datos, Delegate p_delegado, IServicioDeTareas.Guardado p_guardado)
		{
			// The delegate must return ValueTask<TResultado>. Its parameters are filled when it
			// runs: CancellationToken gets the stopping token, long gets the task code, and any
			// other type is resolved from the task's own scope.
			if (!p_delegado.Method.ReturnType.IsAssignableTo(typeof(ValueTask<TResultado>)))
				throw new ArgumentException("El delegado debe devolver un objecto de tipo ValueTask o tipo ValueTask<" + typeof(TResultado).Name + ">", nameof(p_delegado));

			// At least one CancellationToken parameter is required.
			if (!p_delegado.Method.GetParameters().Any(p => p.ParameterType.IsAssignableTo(typeof(CancellationToken))))
				throw new ArgumentException("El delegado debe tener un parámetro de entrada de tipo CancellationToken", nameof(p_delegado));

			// This scope only serves to create the record. It is disposed when this method
			// returns, while the task runs in a scope of its own.
			using var v_scope = proveedorDeServicios.CreateScope();
			var v_proveedorDeServicios = v_scope.ServiceProvider;

			/* La tarea inicial se ejecuta con el mismo usuario que lanza la peticion.
			 */
			/* Aunque parezca que sobra, contextAccesor.HttpContext puede desaparecer es este mismo metodo, ya que
			 * se ejecuta en un 'scope' que puede desaparecer en cualquier instante, de tal modo que, por ejemplo,
			 * si se recupera HttpContext.User.Identity.Name aqui y se utiliza dentro de la funcion, en la segunda ocasión
			 * produce la excepción NullReferenceException ya que el scope ya ha sido barrido.
			 *
			 * Para evitar eso, se salva el usuario que ejecuta la tarea en la variable dentro del scope.
			 */
			var v_usuario = contextAccesor.HttpContext.User;

			var v_servicioDeEstadoDeTareas = v_proveedorDeServicios.GetRequiredService<IServicioDeEstadoDeTareas>();

			// The record is created even with SinGuardado so the task has a code for long
			// parameters; it is then deleted at once.
			var v_tarea = v_servicioDeEstadoDeTareas.Crea<TDatos, TResultado>(p_descripcion, p_datos, EstadoDeTarea.Pendiente);
			if (p_guardado == IServicioDeTareas.Guardado.SinGuardado)
			{
				v_servicioDeEstadoDeTareas.Borra<TDatos, TResultado>(v_tarea.Cod);
			}

			var v_delegadoClosure = DameFuncion(v_tarea, p_delegado, p_guardado);

			try
			{
				// Sin el contexto de la petición: la tarea pone el suyo sin quitárselo a la petición
				using (ExecutionContext.SuppressFlow())
					Task.Run(() => v_delegadoClosure(v_usuario, tokenDeCancelacion));
			}
			catch (TareaInterrumpidaException v_ex)
			{
				logger.LogError(v_ex, $"Tarea '{v_tarea.Descripcion}' interrumpida");
				if (p_guardado != IServicioDeTareas.Guardado.SinGuardado)
				{
					v_tarea = v_servicioDeEstadoDeTareas.Actualiza(v_tarea.Cod, v_tarea.Descripcion, v_tarea.Datos, EstadoDeTarea.Interrumpida, v_tarea.Fecha_inicio, null, v_ex is TareaInterrumpidaException<TResultado> v_exParcial ? v_exParcial.ResultadoParcial : default(TResultado));
				}
				throw;
			}
			catch (TareaFallidaException v_ex)
			{
				logger.LogError(v_ex, $"Tarea '{v_tarea.Descripcion}' fallida");
				if (p_guardado != IServicioDeTareas.Guardado.SinGuardado)
				{
					v_tarea = v_servicioDeEstadoDeTareas.Actualiza(v_tarea.Cod, v_tarea.Descripcion, v_tarea.Datos, EstadoDeTarea.Fallida, v_tarea.Fecha_inicio, DateTime.UtcNow, v_ex is TareaFallidaException<TResultado> v_exParcial ? v_exParcial.ResultadoParcial : default(TResultado), new ErrorDeTarea { Mensaje = v_ex.Message, Codigo = v_ex.CodigoDeError, Detalle = v_ex.StackTrace });
				}
				throw;
			}
			catch (Exception v_ex)
			{
				logger.LogError(v_ex, $"Tarea '{v_tarea.Descripcion}' fallida");
				if (p_guardado != IServicioDeTareas.Guardado.SinGuardado)
				{
					v_tarea = v_servicioDeEstadoDeTareas.Actualiza(v_tarea.Cod, v_tarea.Descripcion, v_tarea.Datos, EstadoDeTarea.Fallida, v_tarea.Fecha_inicio, DateTime.UtcNow, default(TResultado), new ErrorDeTarea { Mensaje = v_ex.Message, Codigo = TareaFallidaException.ErrorInesperado, Detalle = v_ex.StackTrace });
				}
				throw;
			}

			// Returned without waiting for the task, still Pendiente.
			return v_tarea;
		}

		/// <summary>
		/// This closure runs on the thread pool. It gets the user captured at launch, because the
		/// request's HttpContext may be gone by then.
		/// </summary>
		private Func<ClaimsPrincipal, CancellationToken, ValueTask> DameFuncion<TDatos, TResultado>(Tarea<TDatos, TResultado> p_tarea, Delegate p_delegado, IServicioDeTareas.Guardado p_guardado)
		{
			return (async (p_user, p_token) =>
			{
				using var v_scope = proveedorDeServicios.CreateScope();
				var v_proveedorDeServicios = v_scope.ServiceProvider;

				/* Esta funcion se ejecuta en el Thread pool donde la sesion de usuario desaparece, por lo que debemos
					 * forzar la sesion del usuario que hemos guardado antes manualmente.
					 * Esto es necesario para que tareas del tipo en las que dentro hay una llamada a un servicio que usa la conexion/transaccion
					 * configurada durante el ciclo de vida del objeto, quede eligido el objeto de conexión apropiado.
					 * Por ejemplo, Two-Phase commit.
					 *
					 * Recordar que estos objetos que 'actuan' de la sesion del usuario, son del tipo 'scope' y solo existen
					 * durante su ejecución. Fuera de su ámbito, HttpContext es null.
					 */
				var v_contextAccessor = v_proveedorDeServicios.GetRequiredService<IHttpContextAccessor>();
				// A bare context holding only the user: the task has no request path, headers or
				// items.
				v_contextAccessor.HttpContext = new DefaultHttpContext() { User = p_user };
				var v_servicioDeEstadoDeTareas = v_proveedorDeServicios.GetRequiredService<IServicioDeEstadoDeTareas>();

				try
				{
					// Marks the task EnEjecucion and stamps the start time, which the final
					// updates reuse.
					if (p_guardado != IServicioDeTareas.Guardado.SinGuardado)
					{
						p_tarea = v_servicioDeEstadoDeTareas.Actualiza<TDatos, TResultado>(p_tarea.Cod, p_tarea.Descripcion, p_tarea.Datos, EstadoDeTarea.EnEjecucion, DateTime.UtcNow);
					}
					// Parameters of types that are not registered get null from GetService.
					var v_parametros = p_delegado.Method.GetParameters()
									.Select(p =>
									{
										if (p.ParameterType.IsAssignableTo(typeof(CancellationToken))) return (object)p_token;
										else if (p.ParameterType.IsAssignableTo(typeof(long))) return p_tarea.Cod;
										else return v_proveedorDeServicios.GetService(p.ParameterType);
									})
									.ToArray();
					var v_delegado = p_delegado.DynamicInvoke(v_parametros);
					// If the delegate returned a plain ValueTask, this cast throws
					// InvalidCastException, which the general catch records as ErrorInesperado.
					var v_resultado = await (ValueTask<TResultado>)v_delegado;

					if (p_guardado != IServicioDeTareas.Guardado.SinGuardado)
					{
						p_tarea = v_servicioDeEstadoDeTareas.Actualiza(p_tarea.Cod, p_tarea.Descripcion, p_tarea.Datos, EstadoDeTarea.Finalizada, p_tarea.Fecha_inicio, DateTime.UtcNow, v_resultado);
					}
					// With GuardadoHastaFinalizarCorrectamente the record is deleted only after
					// success. Failures leave it Fallida or Interrumpida.
					if (p_guardado == IServicioDeTareas.Guardado.GuardadoHastaFinalizarCorrectamente)
					{
						v_servicioDeEstadoDeTareas.Borra<TDatos, TResultado>(p_tarea.Cod);
					}
					logger.LogInformation($"Tarea '{p_tarea.Descripcion}' finalizada: '{p_tarea.Resultado}'");
				}
				catch (TareaInterrumpidaException v_ex)
				{
					logger.LogError(v_ex, $"Tarea '{p_tarea.Descripcion}' interrumpida");
					if (p_guardado != IServicioDeTareas.Guardado.SinGuardado)
					{
						var v_exParcial = v_ex as TareaInterrumpidaException<TResultado>;
						// Interrupted tasks keep no end date. A partial result is saved only if
						// the exception carries TResultado.
						p_tarea = v_servicioDeEstadoDeTareas.Actualiza(p_tarea.Cod, p_tarea.Descripcion, p_tarea.Datos, EstadoDeTarea.Interrumpida, p_tarea.Fecha_inicio, null, v_exParcial != null ? v_exParcial.ResultadoParcial : default(TResultado));
					}
					throw;
				}
				catch (TareaFallidaException v_ex)
				{
					logger.LogError(v_ex, $"Tarea '{p_tarea.Descripcion}' fallida");
					if (p_guardado != IServicioDeTareas.Guardado.SinGuardado)
					{
						var v_exParcial = v_ex as TareaFallidaException<TResultado>;
						p_tarea = v_servicioDeEstadoDeTareas.Actualiza(p_tarea.Cod, p_tarea.Descripcion, p_tarea.Datos, EstadoDeTarea.Fallida, p_tarea.Fecha_inicio, DateTime.UtcNow, v_exParcial != null ? v_exParcial.ResultadoParcial : default(TResultado), new ErrorDeTarea { Mensaje = v_ex.Message, Codigo = v_ex.CodigoDeError, Detalle = v_ex.StackTrace });
					}
					throw;
				}
				catch (Exception v_ex)
				{
					logger.LogError(v_ex, $"Tarea '{p_tarea.Descripcion}' fallida");
					if (p_guardado != IServicioDeTareas.Guardado.SinGuardado)
					{
						p_tarea = v_servicioDeEstadoDeTareas.Actualiza(p_tarea.Cod, p_tarea.Descripcion, p_tarea.Datos, EstadoDeTarea.Fallida, p_tarea.Fecha_inicio, DateTime.UtcNow, default(TResultado), new ErrorDeTarea { Mensaje = v_ex.Message, Codigo = TareaFallidaException.ErrorInesperado, Detalle = v_ex.StackTrace });
					}
					throw;
				}
				finally
				{
					// GuardadoHastaFinalizar deletes the record however the task ends, after the
					// state updates above.
					if (p_guardado == IServicioDeTareas.Guardado.GuardadoHastaFinalizar)
					{
						v_servicioDeEstadoDeTareas.Borra<TDatos, TResultado>(p_tarea.Cod);
					}
				}
			});
		}

		/// <summary>
		/// Set when the host starts; a task launched before then gets the default token, which is
		/// never cancelled.
		/// </summary>
		protected override Task ExecuteAsync(CancellationToken p_tokenDeCancelacion)
		{
			tokenDeCancelacion = p_tokenDeCancelacion;
			return Task.CompletedTask;
		}
	}
}
