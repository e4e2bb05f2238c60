namespace Dalrazo.ComunesApi.Modelos
{
    /// <summary>Dalrazo.Api: Identificador único de un usuario, tal como viaja en la reivindicación "sub" de los tokens</summary>
    /// <param name="Hash">El identificador del usuario</param>
    public record IdUsuario(string Hash)
    {
        /// <summary>Dalrazo.Api: Obtiene el identificador de usuario a partir de su texto</summary>
        public static explicit operator IdUsuario(string p_hash) => new IdUsuario(p_hash);
    }
}
