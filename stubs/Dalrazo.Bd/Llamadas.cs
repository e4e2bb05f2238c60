// Stand-in for the maker's Dalrazo.Bd library (it can't be had): the calls to the database that the
// library makes, run in a transaction on the connection handed in.
using System;
using System.Data;
using System.Data.Common;

namespace Dalrazo.Bd.Llamadas
{
    /// <summary>Error devuelto por la base de datos.</summary>
    public class DalrazoException : Exception
    {
        public DalrazoException(string p_mensaje) : base(p_mensaje) { }
    }

    /// <summary>Llamadas a la base de datos.</summary>
    public static class LlamadaABd
    {
        /// <summary>Ejecuta la llamada en una transacción de la conexión y la confirma; ante un error de la base de datos la deshace y lanza <see cref="DalrazoException"/>.</summary>
        public static void Ejecuta(IDbConnection p_conexion, Action<IDbTransaction> p_llamada)
        {
            using IDbTransaction v_transaccion = p_conexion.BeginTransaction();
            try
            {
                p_llamada(v_transaccion);
            }
            catch (Exception v_ex) when (v_ex is DbException or DalrazoException)
            {
                v_transaccion.Rollback();
                if (v_ex is DalrazoException) throw;
                throw new DalrazoException(v_ex.Message);
            }
            v_transaccion.Commit();
        }
    }
}

namespace Dalrazo.Bd.Llamadas.Utilidades
{
    /// <summary>Comandos sobre la transacción en curso.</summary>
    public static class Comandos
    {
        /// <summary>Ejecuta la consulta con sus parámetros (nombre, valor) y devuelve el primer valor.</summary>
        public static object DameValor(IDbTransaction p_transaccion, string p_sql, params (string Nombre, object Valor)[] p_parametros)
        {
            using IDbCommand v_comando = p_transaccion.Connection.CreateCommand();
            v_comando.Transaction = p_transaccion;
            v_comando.CommandText = p_sql;
            foreach ((string v_nombre, object v_valor) in p_parametros)
            {
                IDbDataParameter v_parametro = v_comando.CreateParameter();
                v_parametro.ParameterName = v_nombre;
                v_parametro.Value = v_valor ?? DBNull.Value;
                v_comando.Parameters.Add(v_parametro);
            }
            return v_comando.ExecuteScalar();
        }
    }
}
