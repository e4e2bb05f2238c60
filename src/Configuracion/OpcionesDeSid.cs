namespace Dalrazo.ComunesApi.Configuracion {
/// <summary>Dalrazo.Api: Configuración de las opciones relativas a las Sesiones de Usuario</summary>
public class OpcionesDeSid{ 

#region Miembros
/// <summary>Dalrazo.Api: Duración de la sesión del usuario en minutos desde el último acceso</summary>
public int DuracionSid { get; set; } = 0;
/// <summary>Dalrazo.Api: La llave secreta para crear las sesiones de usuario</summary>
public string LlaveSid { get; set; } = null;
#endregion
}
}
