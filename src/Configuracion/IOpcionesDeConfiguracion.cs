using System;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;

namespace Dalrazo.ComunesApi.Configuracion {
/// <summary>Dalrazo.Api: Interfaz de servicio de inicialización durante la configuración del arranque</summary>
/// <summary>
/// La interfaz de configuración permite configurar todos aquellos aspectos del API que necesiten ser configurados con posterioridad
/// al arranque del API, es decir, en la configuración.
/// </summary>
 public interface IOpcionesDeConfiguracion{ 

#region Propiedades
/// <summary>Dalrazo.Api: Opciones de configuración para los Middlewares</summary>
IOpcionesDeConfiguracionDeMiddlewares Middlewares {get ;}
/// <summary>Dalrazo.Api: Opciones de configuración de idiomas</summary>
IOpcionesDeConfiguracionDeIdiomas Idiomas {get ;}
/// <summary>Dalrazo.Api: Opciones de configuración de documentación</summary>
IOpcionesDeConfiguracionDeDocumentacion Documentacion {get ;}
/// <summary>Dalrazo.Api: Opciones de configuración de trazas</summary>
IOpcionesDeConfiguracionDeTrazas Trazas {get ;}
#endregion

#region Métodos
/// <summary>Dalrazo.Api: Especificación de las acciones necesarias para configurar el API</summary>
void  Usa (Action<IApplicationBuilder> p_configuracion );
#endregion
}
}
