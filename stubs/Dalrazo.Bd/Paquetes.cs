// Stand-in for the database packages PARAM_PKG and USRNOM_PKG (they can't be had): plain tables
// PARAM(NOMBRE, VALOR) and USRNOM(COD, PASS) on the connection handed in.
using System.Data;
using Dalrazo.Bd.Llamadas;
using Dalrazo.Bd.Llamadas.Utilidades;

namespace Dalrazo.Bd.Paquetes
{
    /// <summary>Parámetros de la aplicación.</summary>
    public static class Param_pkg
    {
        /// <summary>Devuelve el valor del parámetro, o null si no existe.</summary>
        public static string DAME_PARAM(IDbTransaction p_transaccion, string p_nombre)
            => Comandos.DameValor(p_transaccion, "SELECT VALOR FROM PARAM WHERE NOMBRE = :p_nombre", ("p_nombre", p_nombre)) as string;
    }

    /// <summary>Usuarios.</summary>
    public static class Usrnom_pkg
    {
        /// <summary>Lanza <see cref="DalrazoException"/> si la contraseña no es la del usuario.</summary>
        public static void USRNOM_COD_PASS_CORRECTO(IDbTransaction p_transaccion, string p_usuario, string p_password)
        {
            object v_cuenta = Comandos.DameValor(p_transaccion, "SELECT COUNT(*) FROM USRNOM WHERE COD = :p_cod AND PASS = :p_pass", ("p_cod", p_usuario), ("p_pass", p_password));
            if (System.Convert.ToInt64(v_cuenta) == 0)
                throw new DalrazoException("USRNOM-1: Usuario o contraseña incorrectos.");
        }
    }
}
