namespace Dalrazo.ComunesApi.Configuracion {
/// <summary>Dalrazo.Api: Configuración de las opciones de trazas</summary>
public class OpcionesDeTrazas{ 

#region Miembros
/// <summary>Dalrazo.Api: Ruta raíz donde se generarán los ficheros de trazas</summary>
public string RutaRaiz { get; set; } = null;
/// <summary>Dalrazo.Api: Nombre del fichero de trazas</summary>
public string NombreFichero { get; set; } = null;
/// <summary>Dalrazo.Api: Filtro de las trazas</summary>
public string Filtro { get; set; } = null;
/// <summary>Dalrazo.Api: Máximo de días que debe contemplar el fichero</summary>
public int MaxDias { get; set; } = 0;
#endregion
}
}
