namespace Dalrazo.ComunesApi.Modelos
{
    /// <summary>Dalrazo.Api: Información global del API que se inyecta como singleton</summary>
    public class InformacionDelApi
    {
        /// <summary>Dalrazo.Api: Descripción del API, leída del recurso incrustado Descripcion.md</summary>
        public string Descripcion { get; set; }
    }
}
