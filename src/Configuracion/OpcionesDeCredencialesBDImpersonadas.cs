namespace Dalrazo.ComunesApi.Configuracion {
/// <summary>Dalrazo.Api: Configuración de los usuarios de BD impersonados</summary>
public class OpcionesDeCredencialesBDImpersonadas{ 

#region Miembros
/// <summary>Dalrazo.Api: Pseudónimo del usuario impersonado</summary>
public string Uid { get; set; } = null;
#endregion
}
}
