/*
 * For every action that takes a parameter assignable to IDbConnection, the generated operation
 * gets an "ssid" session header and a 401 response. The connection's own sub-parameters are
 * removed from the operation.
 */
using System.Data;
using System.Linq;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Dalrazo.ComunesApi.Documentacion
{
	/// <summary>
	/// Documentación técnica. Parámetro IDbConnection
	/// </summary>
	public class DocIDbConnectionFilter : IOperationFilter
	{	
		/// <inheritdoc />
		public void Apply(OpenApiOperation operation, OperationFilterContext context)
		{
			var v_parametros = context.ApiDescription.ActionDescriptor.Parameters;
			// Only the first matching parameter is handled, even if an action has several.
			var v_parametroIDbConnection = v_parametros.FirstOrDefault(p_parametro => typeof(IDbConnection).IsAssignableFrom(p_parametro.ParameterType));
				
			if (v_parametroIDbConnection != null)
			{
				operation.Parameters.Add(new OpenApiParameter() {
					Name = "ssid",
					Description = "Id de sesión obtenido en el método de inicio de sesión.",
					In = ParameterLocation.Header,
					AllowEmptyValue = false,
					Schema = new OpenApiSchema { Type = "string($sid)" } // Se especifica el tipo según `formatos` en la definición de propiedades
				});
				// For a parameter named "conexion", entries such as "conexion.ConnectionString"
				// are matched without regard to case. ToArray copies the matches first, because
				// removing from the list while a lazy Where still walks it would throw.
				var v_parametrosIDbConnection = operation.Parameters.Where(p_parametro => p_parametro.Name.StartsWith(v_parametroIDbConnection.Name + ".", System.StringComparison.OrdinalIgnoreCase)).ToArray();
					
				foreach (var v_parametro in v_parametrosIDbConnection)
				{
					operation.Parameters.Remove(v_parametro);
				}
					
				// Adding "401" when the action already documents it would throw on the duplicate
				// key.
				if(!operation.Responses.ContainsKey("401"))
				{
					operation.Responses.Add("401", new OpenApiResponse() {
						Description = "No autorizado."
					});
				}
			}
		}
	}
}
