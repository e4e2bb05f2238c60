using System;

namespace Dalrazo.ComunesApi.Excepciones
{
    /// <summary>
    /// Excepción que indica que una tarea se ha realizado incorrectamente
    /// </summary>
    public class TareaFallidaException<T> : TareaFallidaException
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
        /// <param name="p_codigoDeError">Código de error</param>
        /// <param name="p_mensaje">Mensaje de error</param>
        /// <param name="p_resultadoParcial">Resultado</param>
        public TareaFallidaException(string p_codigoDeError, string p_mensaje, T p_resultadoParcial) : base(p_codigoDeError, p_mensaje)
        {
            // Stored as given, default(T) included. Only a catch of the generic type can read it.
            // A catch of the base type sees just the code and message.
            ResultadoParcial = p_resultadoParcial;
        }
    }

    /// <summary>
    /// Excepción que indica que una tarea se ha realizado incorrectamente
    /// </summary>
    public class TareaFallidaException : Exception
    {
        /// <summary>
        /// Error inesperado
        /// </summary>
        public const string ErrorInesperado = "00";

        /// <summary>
        /// Obtiene el código de error
        /// </summary>
        public string CodigoDeError { get; init; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="p_codigoDeError">Código de error</param>
        /// <param name="p_mensaje">Mensaje de error</param>
        public TareaFallidaException(string p_codigoDeError, string p_mensaje) : base(p_mensaje)
        {
            // Code passed by the caller. ErrorInesperado ("00") is the code for unexpected
            // failures. Being init, it can also be overridden in an object initializer.
            CodigoDeError = p_codigoDeError;
        }
    }
}
