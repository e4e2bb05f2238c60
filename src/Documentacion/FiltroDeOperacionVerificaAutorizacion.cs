/*
 * Marks Swagger operations whose action needs authorization by adding 401 and 403 responses and a
 * bearer JWT security requirement. Swashbuckle calls Apply once per operation, and it decides from
 * Authorize and AllowAnonymous attributes on the action and its controller.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Dalrazo.ComunesApi.Documentacion
{
    public class FiltroDeOperacionVerificaAutorizacion : IOperationFilter
	{
		public void Apply(OpenApiOperation p_operacion, OperationFilterContext p_contexto)
		{
			if (!p_contexto.ApiDescription.TryGetMethodInfo(out var l_metodo)
			    || l_metodo == null)
			{
				return;
			}

			var l_accionRequierePermiso = false;

			if (l_metodo.MemberType == System.Reflection.MemberTypes.Method)
			{
				// An Authorize attribute on the controller protects every action unless the action
				// has AllowAnonymous.
				var l_controladorTienePermiso =
					l_metodo.DeclaringType?
						.GetCustomAttributes(true)
						.OfType<AuthorizeAttribute>()
						.Any()
					?? false;

				if (l_controladorTienePermiso)
				{
					var l_metodoPublico =
						l_metodo
							.GetCustomAttributes(true)
							.OfType<AllowAnonymousAttribute>()
							.Any();
					l_accionRequierePermiso = !l_metodoPublico;
				}
				else
				{
					// Without a controller-level Authorize, only an Authorize on the action itself
					// counts.
					l_accionRequierePermiso =
						l_metodo
							.GetCustomAttributes(true)
							.OfType<AuthorizeAttribute>()
							.Any();
				}
			}

			if (!l_accionRequierePermiso)
			{
				return;
			}

			// Existing entries are kept, because Add throws on a duplicate key.
			if (p_operacion.Responses.Any(r => r.Key == "401") == false)
			{
				p_operacion.Responses.Add("401",
					new OpenApiResponse { Description = "No autorizado" });
			}

			if (p_operacion.Responses.Any(r => r.Key == "403") == false)
			{
				p_operacion.Responses.Add("403",
					new OpenApiResponse { Description = "Prohibido" });
			}

			// This replaces any earlier security list. The reference names a scheme with Id
			// "Bearer", and its scope list stays empty.
			p_operacion.Security = new List<OpenApiSecurityRequirement>
			{
				new OpenApiSecurityRequirement
				{
					{
						new OpenApiSecurityScheme
						{
							Scheme = "bearer",
							BearerFormat = "JWT",
							Name = "Authorization",
							In = ParameterLocation.Header,
							Type = SecuritySchemeType.Http,
							Description = "Introduzca su token de autorización.",
							Reference = new OpenApiReference
							{
								Id = "Bearer",
								Type = ReferenceType.SecurityScheme
							}
						},
						new List<string>()
					}
				}
			};
		}
	}
}
