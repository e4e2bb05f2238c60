using System.Text.RegularExpressions;

namespace Dalrazo.ComunesApi.Modelos
{
    /// <summary>Dalrazo.Api: Utilidades para las cadenas de conexión Oracle</summary>
    public static class UtilidadesDeConexionOracle
    {
        /// <summary>Dalrazo.Api: Separa una cadena de conexión Oracle de la forma usuario/password@bd; si no tiene esa forma, todo es null</summary>
        public static void TrataCadenaDeConexion(string p_cadena, out string p_usuario, out string p_password, out string p_bd)
        {
            Match v_coincidencia = Regex.Match(p_cadena ?? "", "^(?<Usuario>[^/]*)/(?<Password>[^@]*)@(?<Bd>[\\w\\W]*)$");
            p_usuario = v_coincidencia.Success ? v_coincidencia.Groups["Usuario"].Value : null;
            p_password = v_coincidencia.Success ? v_coincidencia.Groups["Password"].Value : null;
            p_bd = v_coincidencia.Success ? v_coincidencia.Groups["Bd"].Value : null;
        }
    }
}
