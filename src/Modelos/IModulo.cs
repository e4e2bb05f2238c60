namespace Dalrazo.ComunesApi.Modelos
{
    /// <summary>Dalrazo.Api: Módulo del API que se exporta en el contenedor de módulos</summary>
    public interface IModulo
    {
    }
}
