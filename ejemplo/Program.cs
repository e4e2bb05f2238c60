/*
 * Builds and runs the web application. It first reads the documentation and JWT options from
 * configuration, then registers controllers, API versioning, Swagger documentation, language
 * handling, JWT bearer authentication with permission-based authorization, and marked services.
 * After building, it sets up the middleware pipeline and maps the controllers.
 */
using System.Reflection;
using Dalrazo.ComunesApi.Configuracion;
using Dalrazo.ComunesApi.Conversores;
using Dalrazo.ComunesApi.Documentacion;
using Dalrazo.ComunesApi.Filtros;
using Dalrazo.ComunesApi.Servicios;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Swashbuckle.AspNetCore.SwaggerGen;

WebApplicationBuilder v_constructor = WebApplication.CreateBuilder(args);
IServiceCollection v_servicios = v_constructor.Services;
IConfiguration v_configuracion = v_constructor.Configuration;

OpcionesDeDocumentacion v_opcionesDeDocumentacion = v_configuracion.GetSection(nameof(OpcionesDeDocumentacion)).Get<OpcionesDeDocumentacion>();
// If configuration gives no folder, the documentation falls back to the application's base
// directory.
v_opcionesDeDocumentacion.Ruta ??= AppContext.BaseDirectory; // Carpeta de los comentarios XML
// The JWT section is bound here and also registered as options below. This bound copy supplies the
// bearer validation parameters, while the registered options serve services resolved later.
OpcionesDeJwt v_opcionesDeJwt = v_configuracion.GetSection(nameof(OpcionesDeJwt)).Get<OpcionesDeJwt>();
v_servicios.Configure<OpcionesDeJwt>(v_configuracion.GetSection(nameof(OpcionesDeJwt)));
v_servicios.Configure<OpcionesFiltroMaximoElementos>(v_configuracion.GetSection(nameof(OpcionesFiltroMaximoElementos)));

v_constructor.WebHost.UsaInformacionDeApi(Assembly.GetExecutingAssembly());
// Registering the filter globally applies it to every controller action, with its limits taken
// from the options registered above.
v_servicios.AddControllers(p_opciones => p_opciones.Filters.Add<FiltroMaximoElementos>())
    .AddJsonOptions(p_opciones => p_opciones.JsonSerializerOptions.Converters.Add(new ConversorDynamic()));
v_servicios.IncluyeVersionadoDelApi();
v_servicios.InicializaDocumentacion(v_opcionesDeDocumentacion, new[]
{
    new FilterDescriptor { Type = typeof(FiltroDeOperacionBatch), Arguments = Array.Empty<object>() },
    new FilterDescriptor { Type = typeof(FiltroDeDocumentoIncluyeExtensiones), Arguments = Array.Empty<object>() }
});
v_servicios.ConfigureSwaggerGen(p_opciones => p_opciones.OperationFilter<DocIDbConnectionFilter>());
v_servicios.ConfiguraIdioma();
v_servicios.IncluyeIdiomaDePeticion();

v_servicios.AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
    .AddJwtBearer(p_opciones => p_opciones.TokenValidationParameters = v_opcionesDeJwt.DameParametrosDeValidacion());
v_servicios.AddSingleton<IAuthorizationPolicyProvider, ProveedorDePoliticaDePermisos>();
v_servicios.AddSingleton<IAuthorizationHandler, HandlerDePermisos>();

v_servicios.AddHttpContextAccessor();
v_servicios.IncluyeServiciosMarcados(typeof(ServicioDeTokens).Assembly, Assembly.GetExecutingAssembly());

// Services are fixed from this point. The documentation provider used below can only be resolved
// after the build.
WebApplication v_aplicacion = v_constructor.Build();

// Cada petición de un lote recorre lo que sigue al middleware de lotes: excepciones e idiomas incluidos.
v_aplicacion.ConfiguraMiddlewareDeEjecucionEnLotes("/batch");
// Each middleware wraps the ones added after it. Placing this one early means exceptions thrown by
// routing, authorization or controllers reach it.
v_aplicacion.ConfiguraMiddlewareDeExcepciones();
v_aplicacion.UsaIdiomas(new[] { "es-ES", "en-GB" });
v_aplicacion.ConfiguraMiddlewareEstandarOAMedida();
v_aplicacion.UseLibsStaticFiles();
// Routing has to come before authentication and authorization, so that authorization can see the
// selected endpoint's metadata.
v_aplicacion.UseRouting();
v_aplicacion.UseAuthentication();
v_aplicacion.UseAuthorization();
v_aplicacion.ConfiguraDocumentacion(v_aplicacion.Services.GetRequiredService<IApiVersionDescriptionProvider>(), v_opcionesDeDocumentacion);
v_aplicacion.MapControllers();

// Blocks until the host shuts down.
v_aplicacion.Run();
