namespace Dalrazo.ComunesApi.Modelos
{
    /// <summary>Dalrazo.Api: Credenciales de conexión a una base de datos</summary>
    public interface ICredencialesBD
    {
        /// <summary>Dalrazo.Api: Usuario</summary>
        string Usuario { get; }
        /// <summary>Dalrazo.Api: Contraseña</summary>
        string Password { get; }
        /// <summary>Dalrazo.Api: Base de datos</summary>
        string BaseDeDatos { get; }
    }

    /// <summary>Dalrazo.Api: Credenciales de una cuenta suplantadora, con las del usuario impersonado al que suplanta</summary>
    public interface ICredencialesBDSuplantadas : ICredencialesBD
    {
        /// <summary>Dalrazo.Api: Usuario suplantado</summary>
        string UsuarioSuplantado { get; }
        /// <summary>Dalrazo.Api: Contraseña del usuario suplantado</summary>
        string PasswordSuplantado { get; }
    }

    /// <inheritdoc />
    public class CredencialesBD : ICredencialesBD
    {
        /// <inheritdoc />
        public string Usuario { get; init; }
        /// <inheritdoc />
        public string Password { get; init; }
        /// <inheritdoc />
        public string BaseDeDatos { get; init; }
    }

    /// <inheritdoc cref="ICredencialesBDSuplantadas" />
    public class CredencialesBDSuplantadas : CredencialesBD, ICredencialesBDSuplantadas
    {
        /// <inheritdoc />
        public string UsuarioSuplantado { get; init; }
        /// <inheritdoc />
        public string PasswordSuplantado { get; init; }
    }
}
