using System;
using System.Net;
using Dalrazo.ComunesApi.Atributos;

namespace Dalrazo.ComunesApi.Excepciones
{
	/// <summary>
	/// Excepcion que se crea para indicar que el recurso no esta permitido
	/// </summary>
	[Respuesta(HttpStatusCode.Forbidden, "No permitido")]
	public class NoPermitidoException : Exception
	{
		/// <summary>
		/// Constructor por defecto
		/// </summary>
		public NoPermitidoException()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="p_mensaje">Mensaje de error</param>
		public NoPermitidoException(string p_mensaje) : base(p_mensaje) { }
	}
}
