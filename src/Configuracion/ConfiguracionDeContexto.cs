using System.Data;
using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Oracle.EntityFrameworkCore.Infrastructure;

namespace Dalrazo.ComunesApi.Configuracion
{
	public static class ConfiguracionDeContexto
	{
		/*
		 * En cada proyecto donde se quiera utilizar los repositorios Entity Framework (o cualquier otro repositorio que utilice
		 * la unidad DbContext), debe incluirse una llamada a este método (Ej. en Startup.cs:
		 * 		services.IncluyeContextoOracle<TContexto>();
		 */
		public static void IncluyeContextoOracle<TContexto>(this IServiceCollection p_servicios)
					where TContexto : DbContext
		{
			// The options are scoped as well as the context, so each scope builds them against
			// that scope's connection.
			p_servicios.AddDbContext<TContexto>((p_proveedorServicios, p_opciones) =>
			{
				var v_conexion = p_proveedorServicios.GetRequiredService<IDbConnection>();
				// The cast requires the registered IDbConnection to be a DbConnection, otherwise
				// resolving the context throws InvalidCastException.
				p_opciones.UseOracle((DbConnection)v_conexion, options => options.UseOracleSQLCompatibility(OracleSQLCompatibility.DatabaseVersion19));
			}, Microsoft.Extensions.DependencyInjection.ServiceLifetime.Scoped, Microsoft.Extensions.DependencyInjection.ServiceLifetime.Scoped);

			// Lets consumers ask for the base DbContext and get the same scoped TContexto
			// instance.
			p_servicios.AddScoped(s => (DbContext)s.GetRequiredService<TContexto>());
		}
	}
}
