using System.Collections.Generic;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Dalrazo.ComunesApi.Configuracion;
using Dalrazo.ComunesApi.Modelos;

namespace Dalrazo.ComunesApi.Servicios
{
    public class ProveedorDeConexion : ProveedorDeConexion<ICredencialesBD>
    {
        public ProveedorDeConexion
        (
            IHttpContextAccessor p_accesorAlContextoHttp,
            IProveedorDeCredencialesBD<ICredencialesBD> p_constructorDeCredenciales,
            IEnumerable<IConstructorDeCadenaConexion> p_constructoresDeCadenaConexion,
            IEnumerable<IConstructorDeConexion> p_constructoresDeConexion,
            IOptions<OpcionesDeBd> p_opcionesDeConexionBd
        )
        : base(p_accesorAlContextoHttp, p_constructorDeCredenciales, p_constructoresDeCadenaConexion, p_constructoresDeConexion, p_opcionesDeConexionBd)
        { }
    }
}
