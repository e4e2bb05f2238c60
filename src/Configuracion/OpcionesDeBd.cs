/*
 * Permitted database connections keyed by string, each holding a Controlador and OrigenDeDatos;
 * null unless set.
 */
using System.Collections.Generic;

namespace Dalrazo.ComunesApi.Configuracion {
public class OpcionesDeBd {
public Dictionary<string, OpcionesDeConexionBd> Permitidas { get; set; } = null;

public class OpcionesDeConexionBd {
public string Controlador { get; set; }
public string OrigenDeDatos { get; set; }
}
}
}
