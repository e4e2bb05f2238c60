using Microsoft.Extensions.DependencyInjection;
using Dalrazo.ComunesApi.Atributos;
using System;
using System.Linq;
using System.Reflection;

namespace Dalrazo.ComunesApi.Configuracion
{
    public static class ConfiguracionDeServiciosMarcados
    {
        /// <summary>Dalrazo.Api: Registra cada clase de los ensamblados marcada con <see cref="ServicioAttribute"/> (o CasoDeUso, Repositorio) para su tipo Para, con su Ambito</summary>
        public static IServiceCollection IncluyeServiciosMarcados(this IServiceCollection p_servicios, params Assembly[] p_ensamblados)
        {
            // If any type of an assembly fails to load, GetTypes throws and no registration from
            // this call happens.
            foreach (Type v_tipo in p_ensamblados.SelectMany(p_ensamblado => p_ensamblado.GetTypes()).Where(p_tipo => p_tipo.IsClass && !p_tipo.IsAbstract))
            {
                // False: only an attribute declared on the class itself counts.
                ServicioAttribute v_servicio = v_tipo.GetCustomAttribute<ServicioAttribute>(false);
                if (v_servicio is not null)
                {
                    // Add appends, so with two registrations for the same Para a single resolve
                    // returns the last one.
                    p_servicios.Add(ServiceDescriptor.Describe(v_servicio.Para, v_tipo, v_servicio.Ambito));
                }
            }

            return p_servicios;
        }
    }
}
