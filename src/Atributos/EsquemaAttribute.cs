using System;

namespace Dalrazo.ComunesApi.Atributos {
/// <summary>Dalrazo.Api: Atributo de esquema</summary>
public class EsquemaAttribute : Attribute{ 

#region Miembros
/// <summary>Dalrazo.Api: Nombre del endpoint</summary>
public string Nombre {get ; set ;}
#endregion

#region Métodos públicos
/// <summary>Dalrazo.Api: Construye un atributo de definición de endpoint</summary>
public  EsquemaAttribute (string p_nombre ){ 
// Nombre has a public setter, so a usage can replace the constructor value.
Nombre =p_nombre ;}
#endregion
}
}
