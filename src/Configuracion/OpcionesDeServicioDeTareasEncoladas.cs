namespace Dalrazo.ComunesApi.Configuracion {
/// <summary>Dalrazo.Api: Configuración del servicio de tareas segregadas en Background Services</summary>
 public abstract class OpcionesDeServicioDeTareasEncoladas{ 

#region Miembros
/// <summary>Dalrazo.Api: Indica si se permite que las tareas en curso puedan ir encadenando nuevas tareas de forma síncrona</summary>
public bool PermitirContinuacionesSincronas { get; set; } = true;
/// <summary>Dalrazo.Api: Indica si hay un único escritor para el canal de encolado de tareas</summary>
public bool WriterUnico { get; set; } = true;
/// <summary>Dalrazo.Api: Indica si hay un único lector para el canal de tareas encoladas</summary>
public bool ReaderUnico { get; set; } = true;
#endregion
}

/// <summary>Dalrazo.Api: Encolado de tareas sin limitación de número</summary>
 public class OpcionesDeServicioDeTareasEncoladasIlimitadas : OpcionesDeServicioDeTareasEncoladas{ 
}
}
