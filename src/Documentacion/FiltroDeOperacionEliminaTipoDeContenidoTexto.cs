using System.Linq;
using Swashbuckle.AspNetCore.SwaggerGen;
using Microsoft.OpenApi.Models;

namespace Dalrazo.ComunesApi.Documentacion
{
	/// <summary>
	/// Eliminar el tipo `text/plain` de la respuesta 
	/// </summary>
	/// <remarks>
	/// Como el lote se compone de multpiples respuestas HTTP, el generador de SwaggerGen (y por ende el de APIGen) no interpreta bien el tipo `multipart/batch` y lo pone como `text/plain`.
	/// Para evitar la confusión se eliminan las respuestas de tipo `text/plain`.
	/// </remarks>
	internal class FiltroDeOperacionEliminaTipoDeContenidoTexto : IOperationFilter
	{
		/// <inheritdoc />
		public void Apply(OpenApiOperation operation, OperationFilterContext context)
		{
			// Applies to every response of every operation, not only the batch one. Any response
			// offering text/plain loses that media type and keeps its others.
			foreach(var (llave, respuesta) in operation.Responses)
			{
				var v_propiedadesAEliminar = respuesta.Content.Where(p => p.Key == "text/plain");
				foreach(var v_propiedad in v_propiedadesAEliminar)
					respuesta.Content.Remove(v_propiedad);
			}
		}
	}
}
