namespace Dalrazo.ComunesApi.Configuracion {
/// <summary>Dalrazo.Api: Configuración del máximo de elementos que se pueden recibir por parámetro</summary>
public class OpcionesFiltroMaximoElementos{ 

#region Miembros
/// <summary>Dalrazo.Api: Cantidad máxima de elementos para los parámetros recibidos como lista</summary>
public int Cantidad { get; set; } = 0;
#endregion
}
}
