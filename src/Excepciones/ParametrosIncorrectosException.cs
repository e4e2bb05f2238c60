using System;
using System.Net;
using Dalrazo.ComunesApi.Atributos;

namespace Dalrazo.ComunesApi.Excepciones
{
	/// <summary>
	/// Excepcion que se crea para indicar que los parametros son incorrectos
	/// </summary>
	[Respuesta(HttpStatusCode.BadRequest, "Parametros Incorrectos")]
	public class ParametrosIncorrectosException : Exception
	{
		/// <summary>
		/// Constructor por defecto
		/// </summary>
		public ParametrosIncorrectosException()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="p_mensaje">Mensaje de error</param>
		public ParametrosIncorrectosException(string p_mensaje) : base(p_mensaje) { }
	}
}
