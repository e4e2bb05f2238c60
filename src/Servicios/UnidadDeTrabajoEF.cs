/*
 * Same Empieza, Valida and Descarta cycle as UnidadDeTrabajo, but the transaction lives in the
 * injected DbContext's Database facade instead of a field, so work done through that context runs
 * inside it. Each method checks CurrentTransaction first and throws InvalidOperationException when
 * called out of order.
 */
using System;
using System.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.DependencyInjection;

namespace Dalrazo.ComunesApi.Servicios
{
	/**
	 * Implementacion del patrón Unidad de trabajo para su uso con Entity framework.
	 */
	public class UnidadDeTrabajoEF : IUnidadDeTrabajo
	{
		private readonly IServiceProvider proveedorDeServicios;
		private readonly DbContext contexto;

		/// <summary>
		/// The underlying ADO.NET transaction, or null while the context has none open.
		/// </summary>
		public IDbTransaction Transaccion => contexto.Database.CurrentTransaction?.GetDbTransaction();

		public UnidadDeTrabajoEF(IServiceProvider p_proveedorDeServicios, DbContext p_contexto)
		{
			proveedorDeServicios = p_proveedorDeServicios;
			contexto = p_contexto;
		}

		[Obsolete("Inyectar el repositorio en la constructora de la clase invocante")]
		public TRepositorio DameRepositorio<TRepositorio>() => proveedorDeServicios.GetRequiredService<TRepositorio>();

		public void Valida()
		{
			if (contexto.Database.CurrentTransaction == null) throw new InvalidOperationException();
			// Tracked changes are written inside the open transaction before the commit; without
			// SaveChanges they would not be part of it.
			contexto.SaveChanges();
			contexto.Database.CurrentTransaction.Commit();
		}

		public void Descarta()
		{
			if (contexto.Database.CurrentTransaction == null) throw new InvalidOperationException();
			contexto.Database.CurrentTransaction.Rollback();
		}

		public void Empieza()
		{
			if (contexto.Database.CurrentTransaction != null) throw new InvalidOperationException();
			contexto.Database.BeginTransaction();
		}
	}
}
