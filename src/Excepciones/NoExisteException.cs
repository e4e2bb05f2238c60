using System;
using System.Net;
using Dalrazo.ComunesApi.Atributos;

namespace Dalrazo.ComunesApi.Excepciones
{
	/// <summary>
	/// Excepcion que se cree para indicar que el recurso no existe
	/// </summary>
	[Respuesta(HttpStatusCode.NotFound, "No encontrado")]
	public class NoExisteException : Exception
	{
		/// <summary>
		/// Constructor por defecto
		/// </summary>
		public NoExisteException()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="p_mensaje">Mensaje de error</param>
		public NoExisteException(string p_mensaje) : base(p_mensaje) { }
	}
}
