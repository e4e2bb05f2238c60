using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Dalrazo.ComunesApi.Tests
{
    /// <summary>Un servidor de pruebas en memoria con los servicios y la tubería dados.</summary>
    public static class Servidor
    {
        /// <summary>
        /// The host comes back already started; disposing it stops the test server.
        /// </summary>
        public static IHost Crea(Action<IServiceCollection> p_servicios, Action<IApplicationBuilder> p_aplicacion)
            => new HostBuilder()
                .ConfigureWebHost(p_web => p_web.UseTestServer().ConfigureServices(p_servicios).Configure(p_aplicacion))
                .Start();
    }
}
