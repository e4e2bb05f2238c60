namespace Dalrazo.ComunesApi.Configuracion {
/// <summary>Dalrazo.Api: Marca los ensamblados cuyos ficheros estáticos incrustados (wwwroot) se sirven con UseLibsStaticFiles</summary>
 public interface IStaticFileLib{ 
}
}
