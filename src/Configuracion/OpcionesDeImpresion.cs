namespace Dalrazo.ComunesApi.Configuracion {
/// <summary>Dalrazo.Api: Configuración de las opciones de impresión</summary>
public class OpcionesDeImpresion{ 

#region Miembros
/// <summary>Dalrazo.Api: Direccion del servidor de impresión Dalrazo (CUPS)</summary>
public string ImpresionServidorDalrazo { get; set; } = null;
/// <summary>Dalrazo.Api: Puerto por el que escucha el servidor de impresión</summary>
public int? ImpresionPuerto { get; set; } = null;
/// <summary>Dalrazo.Api: Dirección del servidor para imprimir informes de 7i</summary>
public string ImpresionServidorReports { get; set; } = null;
/// <summary>Dalrazo.Api: Tiempo de espera máximo en ms para imprimir informes de 7i</summary>
public int? Impresion7iTiempoEspera { get; set; } = null;
/// <summary>Dalrazo.Api: Dirección del servidor de impresión 11G</summary>
public string Impresion11g { get; set; } = null;
#endregion
}
}
