using System.Collections.Generic;

namespace Dalrazo.ComunesApi.Configuracion {
/// <summary>Dalrazo.Api: Configuración de las credenciales de cuentas suplantadoras de usuarios de BD impersonados</summary>
public class OpcionesDeCredencialesBDSuplantadas{ 

#region Miembros
/// <summary>Dalrazo.Api: La colección de cuentas suplantadoras por clave Uid del usuario impersonado suplantado. Son clave valor, siendo la clave el Pseudónimo o Uid del impersonado, y el valor el nombre de usuario de la cuenta suplantadora</summary>
public IDictionary<string,string> Suplantadores {get; set;} = null;
#endregion
}
}
