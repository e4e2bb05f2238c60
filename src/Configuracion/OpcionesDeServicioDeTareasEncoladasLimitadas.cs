using System;

using System.Threading.Channels;

namespace Dalrazo.ComunesApi.Configuracion {
/// <summary>Dalrazo.Api: Encolado de tareas limitado en número</summary>
 public class OpcionesDeServicioDeTareasEncoladasLimitadas : OpcionesDeServicioDeTareasEncoladas{ 

#region Miembros
/// <summary>Dalrazo.Api: Modo de funcionamiento del limitador</summary>
public ModoLimitado Modo { get; set; } = ModoLimitado.Espera;
/// <summary>Dalrazo.Api: Capacidad máxima</summary>
public int Capacidad { get; set; } = 0;
#endregion

/// <summary>Dalrazo.Api: Modo limitado de trabajo con colas limitadas de tareas encoladas</summary>
public enum ModoLimitado{
/// <summary>Dalrazo.Api: Espera cuando hay más tareas encoladas que la capacidad, hasta que haya hueco</summary>
Espera,
/// <summary>Dalrazo.Api: Elimina el nuevo elemento añadido cuando se alcanza la capacidad máxima</summary>
EliminaMasNueva,
/// <summary>Dalrazo.Api: Elimina la tarea más vieja en espera cuando se alcanza la capacidad máxima</summary>
EliminaMasVieja,
/// <summary>Dalrazo.Api: Elimina la tarea añadida en el canal de tareas cuando se alcanza la capacidad máxima</summary>
EliminaAñadida
};
}

/// <summary>Dalrazo.Api: Extensiones del modo limitado de las colas de tareas encoladas</summary>
 public static class ModoLimitadoExtensions{ 

#region Métodos públicos
/// <summary>Dalrazo.Api: Traduce el valor del enunerado para definir el limitador en su correspondencia al limitador de la librería de Canales</summary>
/// <param name="p_modo" type="Dalrazo.ComunesApi.Configuracion.OpcionesDeServicioDeTareasEncoladasLimitadas.ModoLimitado">
/// Dalrazo.Api:
/// Modo limitado
/// </param>
/// <returns type="System.Threading.Channels.BoundedChannelFullMode">
/// Dalrazo.Api:
/// El correspondiente bien de la librería de Canales
/// </returns>
public  static BoundedChannelFullMode ABoundedChannelFullMode(this OpcionesDeServicioDeTareasEncoladasLimitadas.ModoLimitado p_modo)
{
// Maps each mode one to one onto BoundedChannelFullMode. With Espera, writers wait for free space
// instead of losing items.
switch (p_modo)
{
case OpcionesDeServicioDeTareasEncoladasLimitadas.ModoLimitado.Espera:
return BoundedChannelFullMode.Wait;
case OpcionesDeServicioDeTareasEncoladasLimitadas.ModoLimitado.EliminaMasNueva:
return BoundedChannelFullMode.DropNewest;
// DropOldest discards the item that has waited longest.
case OpcionesDeServicioDeTareasEncoladasLimitadas.ModoLimitado.EliminaMasVieja:
return BoundedChannelFullMode.DropOldest;
// DropWrite discards the item being written and leaves the queue unchanged. DropNewest instead
// removes the newest queued item to make room.
case OpcionesDeServicioDeTareasEncoladasLimitadas.ModoLimitado.EliminaAñadida:
return BoundedChannelFullMode.DropWrite;
// A mode added to the enum without a case here throws NotImplementedException when mapped.
default:
throw new NotImplementedException();
}
}
#endregion
}
}
