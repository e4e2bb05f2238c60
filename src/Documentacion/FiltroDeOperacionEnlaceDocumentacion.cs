/*
 * For an action method marked with EnlaceDocumentacionAttribute, the operation's external
 * documentation is set from the attribute's description and URL.
 */
using System;
using System.Reflection;
using Microsoft.OpenApi.Models;
using Dalrazo.ComunesApi.Atributos;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Dalrazo.ComunesApi.Documentacion
{
	/// <summary>
	/// Especifica el enlace a la documentación externa de la operación.
	/// </summary>
	public class FiltroDeOperacionEnlaceDocumentacion : IOperationFilter
	{
		/// <inheritdoc />
		public void Apply(OpenApiOperation p_operacion, OperationFilterContext p_contexto)
		{
			if (!p_contexto.ApiDescription.TryGetMethodInfo(out MethodInfo v_metodo) ||
				v_metodo == null)
				return;
			
			var v_enlace = v_metodo.GetCustomAttribute<EnlaceDocumentacionAttribute>();
			
			if (v_enlace == null)
				return;
			
			// new Uri needs an absolute URL. A null, relative or malformed value throws, and
			// document generation fails.
			p_operacion.ExternalDocs = new OpenApiExternalDocs
			{
				Description = v_enlace.Descripcion,
				Url = new Uri(v_enlace.Url)
			};
		}
	}
}
