using System;

namespace Dalrazo.ComunesApi.Excepciones
{
    /// <summary>
    /// Excepcion que indica que una tarea no se ha podido completar por fallos técnicos
    /// </summary>
    public class TareaInterrumpidaException<T> : TareaInterrumpidaException
    {
        /// <summary>
        /// Resultado obtenido 
        /// </summary>
        /// <remarks>
        /// Indica el resultado obtenido antes del fallo técnico
        /// </remarks>
        public T ResultadoParcial { get; init; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="p_mensaje">Mensaje de error</param>
        /// <param name="p_resultadoParcial">Resultado</param>
        public TareaInterrumpidaException(string p_mensaje, T p_resultadoParcial) : base(p_mensaje) 
        {
            // Stored as given, default(T) included. Unlike TareaFallidaException, this family
            // carries no error code, only the message and this result.
            ResultadoParcial = p_resultadoParcial;
        }
    }

	/// <summary>
	/// Excepcion que indica que una tarea no se ha podido completar por fallos técnicos
	/// </summary>
	public class TareaInterrumpidaException : Exception
	{
		/// <summary>
		/// Constructor por defecto
		/// </summary>
		public TareaInterrumpidaException()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="p_mensaje">Mensaje de error</param>
		public TareaInterrumpidaException(string p_mensaje) : base(p_mensaje) { }
	}
}
