using System;

namespace Dalrazo.ComunesApi.Modelos
{
    /// <summary>Dalrazo.Api: Tarea en segundo plano y su estado, tal como la guarda el servicio de estado de tareas</summary>
    /// <typeparam name="D">El tipo de los datos de entrada</typeparam>
    /// <typeparam name="R">El tipo del resultado</typeparam>
    public class Tarea<D, R>
    {
        /// <summary>Dalrazo.Api: Código de la tarea</summary>
        public long Cod { get; set; }
        /// <summary>Dalrazo.Api: Descripción</summary>
        public string Descripcion { get; set; }
        /// <summary>Dalrazo.Api: Datos de entrada</summary>
        public D Datos { get; set; }
        /// <summary>Dalrazo.Api: Estado</summary>
        public EstadoDeTarea Estado { get; set; }
        /// <summary>Dalrazo.Api: Fecha de inicio de la ejecución</summary>
        public DateTime? Fecha_inicio { get; set; }
        /// <summary>Dalrazo.Api: Fecha de fin de la ejecución</summary>
        public DateTime? Fecha_fin { get; set; }
        /// <summary>Dalrazo.Api: Resultado</summary>
        public R Resultado { get; set; }
        /// <summary>Dalrazo.Api: Error de una tarea fallida</summary>
        public ErrorDeTarea Error { get; set; }
    }

    /// <summary>Dalrazo.Api: Estados de una tarea</summary>
    public enum EstadoDeTarea
    {
        Pendiente,
        EnEjecucion,
        Finalizada,
        Fallida,
        Interrumpida,
        Descartada
    }

    /// <summary>Dalrazo.Api: Error de una tarea fallida</summary>
    public class ErrorDeTarea
    {
        /// <summary>Dalrazo.Api: Mensaje de error</summary>
        public string Mensaje { get; set; }
        /// <summary>Dalrazo.Api: Código de error</summary>
        public string Codigo { get; set; }
        /// <summary>Dalrazo.Api: Detalle del error</summary>
        public string Detalle { get; set; }
    }
}
