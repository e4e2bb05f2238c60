namespace Dalrazo.ComunesApi.Configuracion {
/// <summary>Dalrazo.Api: Configuración de del envío de emails</summary>
public class OpcionesDeEnvioDeEmails{ 

#region Miembros
/// <summary>Dalrazo.Api: Host de la granja de servidores SMTP</summary>
public string Host { get; set; } = null;
/// <summary>Dalrazo.Api: Puerto del host de la granja de servidores SMTP</summary>
public int Puerto { get; set; } = 0;
/// <summary>Dalrazo.Api: Usuario para el envío SMTP</summary>
public string Usuario { get; set; } = null;
/// <summary>Dalrazo.Api: Password para el envío SMTP</summary>
public string Password { get; set; } = null;
#endregion
}
}
