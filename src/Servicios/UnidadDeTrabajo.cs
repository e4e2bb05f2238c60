/*
 * Wraps one IDbConnection and keeps at most one transaction on it, which Empieza opens and Valida
 * or Descarta commits or rolls back and then releases. Calls must alternate: Empieza twice in a
 * row, or Valida or Descarta with nothing open, throws InvalidOperationException. Dispose releases
 * a still-open transaction without committing it.
 */
using System;
using System.Data;
using System.Diagnostics;
using Microsoft.Extensions.DependencyInjection;

namespace Dalrazo.ComunesApi.Servicios
{
	/**
	 * Implementacion de los patrones Unidad de trabajo y, parcialmente, Repository.
	 */
	public class UnidadDeTrabajo : IUnidadDeTrabajo, IDisposable
	{
		private readonly IServiceProvider proveedorDeServicios;
		private readonly IDbConnection conexion;

		/// <summary>
		/// Null whenever no transaction is open, and exposed as is through Transaccion.
		/// </summary>
		private IDbTransaction transaccion;
		public IDbTransaction Transaccion => transaccion;

		public UnidadDeTrabajo(IServiceProvider p_proveedorDeServicios, IDbConnection p_conexion)
		{
			proveedorDeServicios = p_proveedorDeServicios;
			conexion = p_conexion;
		}

		[Obsolete("Inyectar el repositorio en la constructora de la clase invocante")]
		public TRepositorio DameRepositorio<TRepositorio>() => proveedorDeServicios.GetRequiredService<TRepositorio>();

		public void Valida()
		{
			if (transaccion == null) throw new InvalidOperationException();
			Trace.WriteLine("Valida");
			transaccion.Commit();
			transaccion.Dispose();
			// Clearing the field lets a later Empieza start a new transaction.
			transaccion = null;
		}

		public void Descarta()
		{
			if (transaccion == null) throw new InvalidOperationException();
			Trace.WriteLine("Descarta");
			transaccion.Rollback();
			transaccion.Dispose();
			transaccion = null;
		}

		public void Empieza()
		{
			if (transaccion != null) throw new InvalidOperationException();
			Trace.WriteLine("Empieza");
			transaccion = conexion.BeginTransaction();
		}

		public void Dispose()
		{
			if (transaccion != null)
			{
				Trace.WriteLine("Dispose");
				transaccion.Dispose();
				transaccion = null;
			}
		}
	}
}
