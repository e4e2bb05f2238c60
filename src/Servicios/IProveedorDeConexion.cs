using System.Data;
using Dalrazo.ComunesApi.Modelos;

namespace Dalrazo.ComunesApi.Servicios
{
    /// <summary>Dalrazo.Api: Proveedor de conexiones abiertas a la base de datos</summary>
    public interface IProveedorDeConexion
    {
        /// <summary>Dalrazo.Api: Abre una conexión con las credenciales de la petición</summary>
        IDbConnection DameConexionAbierta();

        /// <summary>Dalrazo.Api: Abre una conexión con las credenciales dadas</summary>
        IDbConnection DameConexionAbierta(ICredencialesBD p_credenciales);
    }

    /// <summary>Dalrazo.Api: Proveedor de las credenciales de base de datos</summary>
    public interface IProveedorDeCredencialesBD<TCredenciales> where TCredenciales : ICredencialesBD
    {
        /// <summary>Dalrazo.Api: Devuelve las credenciales de base de datos</summary>
        TCredenciales DameCredencialesBD();
    }

    /// <summary>Dalrazo.Api: Proveedor de la sesión de usuario</summary>
    public interface IProveedorDeSid
    {
        /// <summary>Dalrazo.Api: Devuelve la sesión de usuario</summary>
        Sid DameSid();
    }
}
