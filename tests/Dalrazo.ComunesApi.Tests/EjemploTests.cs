using System.Net;
using Dalrazo.ComunesApi.Atributos;
using Dalrazo.ComunesApi.Configuracion;
using Dalrazo.ComunesApi.Servicios;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Dalrazo.ComunesApi.Tests
{
    public interface ICasoDePrueba { }

    [CasoDeUso(typeof(ICasoDePrueba), ServiceLifetime.Transient)]
    public class CasoDePrueba : ICasoDePrueba { }

    public class CasoDePruebaDerivado : CasoDePrueba { }

    public class EjemploTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private readonly WebApplicationFactory<Program> fabrica;

        public EjemploTests(WebApplicationFactory<Program> p_fabrica) => fabrica = p_fabrica;

        [Fact]
        public void LasClasesMarcadasSeRegistranParaSuTipoConSuAmbito()
        {
            IServiceCollection v_servicios = new ServiceCollection()
                .IncluyeServiciosMarcados(typeof(ServicioDeTokens).Assembly, typeof(EjemploTests).Assembly);

            Assert.Contains(v_servicios, d => d.ServiceType == typeof(IServicioDeTokens) && d.ImplementationType == typeof(ServicioDeTokens) && d.Lifetime == ServiceLifetime.Singleton);
            Assert.Contains(v_servicios, d => d.ServiceType == typeof(IServicioDeTokensBase) && d.ImplementationType == typeof(ServicioDeTokensBase) && d.Lifetime == ServiceLifetime.Scoped);
            Assert.Contains(v_servicios, d => d.ServiceType == typeof(IServicioDePeticionesSpyApi) && d.ImplementationType == typeof(ServicioDePeticionesSpyApi));
            Assert.Single(v_servicios, d => d.ServiceType == typeof(ICasoDePrueba));
            Assert.Contains(v_servicios, d => d.ImplementationType == typeof(CasoDePrueba) && d.Lifetime == ServiceLifetime.Transient);
        }

        [Fact]
        public async Task ElEjemploSirveLaDocumentacionYElScriptDeLaInterfaz()
        {
            HttpClient v_cliente = fabrica.CreateClient();

            string v_yaml = await v_cliente.GetStringAsync("/doc/v1/ejemplo.yaml");
            Assert.Contains("openapi: 3.0.1", v_yaml);
            Assert.Contains("API de ejemplo construida sobre", v_yaml);
            Assert.Contains("scheme: bearer", v_yaml);
            Assert.Contains("/batch:", v_yaml);
            Assert.Contains("x-apigen-titulo: Artículos", v_yaml);
            Assert.Contains("url: https://dalrazo.example/doc/articulos", v_yaml);
            Assert.Contains("'401':", v_yaml);
            Assert.Contains("spyswaui.js", await v_cliente.GetStringAsync("/index.html"));
            HttpResponseMessage v_script = await v_cliente.GetAsync("/js/spyswaui.js");
            Assert.Equal(HttpStatusCode.OK, v_script.StatusCode);
            Assert.Contains("spyswaui", await v_script.Content.ReadAsStringAsync());
        }
    }
}
