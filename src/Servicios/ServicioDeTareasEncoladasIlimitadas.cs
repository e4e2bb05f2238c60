using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dalrazo.ComunesApi.Configuracion;
using System;
using System.Security.Claims;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Dalrazo.ComunesApi.Servicios
{
  /// <summary> Implementación de <see cref="ServicioDeTareasEncoladas{TOpciones}"/>, utiliza un <see cref="Channel"/> de tipo ilimitado.</summary>
  public class ServicioDeTareasEncoladasIlimitadas : ServicioDeTareasEncoladas<OpcionesDeServicioDeTareasEncoladasIlimitadas>
  {
    /// <summary>
    /// Inicializa el servicio a partir de <see cref="OpcionesDeServicioDeTareasEncoladasIlimitadas"/>
    /// </summary>
    /// <param name="p_opciones">Las opciones que hacen referencia a que tipo de canal se va a utilizar. </param>
    /// <param name="p_proveedorDeServicios">El proveedor de servicio que implementa <see cref="IServiceProvider"/>, se utiliza para poder inyectar los servicios</param>
    /// <param name="p_contextAccesor">El accesor al contexto de ejecución (<inheritdoc cref="IHttpContextAccessor"/>)</param>
    /// <param name="p_logger">El logger (<inheritdoc cref="ILogger"/>)</param>
    public ServicioDeTareasEncoladasIlimitadas(IOptions<OpcionesDeServicioDeTareasEncoladasIlimitadas> p_opciones, IServiceProvider p_proveedorDeServicios, IHttpContextAccessor p_contextAccesor,
      ILogger<ServicioDeTareasEncoladasIlimitadas> p_logger)
      : base(p_opciones, p_proveedorDeServicios, p_contextAccesor, p_logger)
    {
    }
    /// <inheritdoc />
    protected override Channel<(ClaimsPrincipal, Func<ClaimsPrincipal, CancellationToken, ValueTask>)> InicializaCanal(OpcionesDeServicioDeTareasEncoladasIlimitadas p_opciones)
    {
      // Writes never wait and are never dropped, so the queue is limited only by memory.
      // SingleReader and SingleWriter are promises to the channel: set them to true only when at
      // most one reader or writer really runs at a time. AllowSynchronousContinuations can run a
      // waiting reader on the writer's thread.
      return Channel.CreateUnbounded<(ClaimsPrincipal, Func<ClaimsPrincipal, CancellationToken, ValueTask>)>(new UnboundedChannelOptions()
      {
        AllowSynchronousContinuations = p_opciones.PermitirContinuacionesSincronas,
        SingleReader = p_opciones.ReaderUnico,
        SingleWriter = p_opciones.WriterUnico
      });
    }
  }
}
