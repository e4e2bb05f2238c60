using System;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Mvc.ModelBinding;
using Dalrazo.ComunesApi.Utilidades;

namespace Dalrazo.ComunesApi.Binders {
/// <summary>Dalrazo.Api: Enlazador de modelo que obtiene un <see cref="System.Enum"/> a partir de su valor de API</summary>
 public class EnumBinder<T>: IModelBinder  where T : struct, Enum  { 

#region Métodos públicos
/// <summary>Dalrazo.Api: Realiza el enlace obteniendo el valor del enum desde el proveedor de valores de la petición http</summary>
public  Task BindModelAsync (ModelBindingContext p_contexto){ if (p_contexto ==null ){ 
throw new ArgumentNullException ("p_contexto" );}
var v_nombre =p_contexto .ModelName ;
var v_valor =p_contexto .ValueProvider .GetValue (v_nombre );
// No value under this model name: Result stays unset and the model is not bound.
if (v_valor ==ValueProviderResult .None ){ 
return Task .CompletedTask ;}
// The raw value is recorded before conversion so model state keeps what was sent.
p_contexto .ModelState .SetModelValue (v_nombre ,v_valor );
var v_texto =v_valor .FirstValue ;
// Empty text also leaves the model unbound rather than converting it.
if (string .IsNullOrEmpty (v_texto )){ 
return Task .CompletedTask ;}
p_contexto .Result =ModelBindingResult .Success (ExtensionesDeEnum .DeValorApi <T>(v_texto ));
return Task .CompletedTask ;}
#endregion
}
}
