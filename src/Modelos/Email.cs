namespace Dalrazo.ComunesApi.Modelos
{
    /// <summary>Dalrazo.Api: Dirección de correo electrónico</summary>
    /// <param name="Direccion">La dirección</param>
    public record Email(string Direccion)
    {
        /// <summary>Dalrazo.Api: La dirección de correo</summary>
        public override string ToString() => Direccion;
    }
}
