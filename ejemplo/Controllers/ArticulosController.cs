using System.Runtime.Serialization;
using Dalrazo.ComunesApi.Atributos;
using Dalrazo.ComunesApi.Binders;
using Dalrazo.ComunesApi.Excepciones;
using Dalrazo.ComunesApi.Modelos;
using Dalrazo.ComunesApi.Servicios;
using Microsoft.AspNetCore.Mvc;

namespace Dalrazo.Ejemplo.Controllers
{
    /// <summary>Artículos de ejemplo</summary>
    [ApiController]
    [ExtensionOpenApi("x-apigen-titulo", "Artículos")]
    public class ArticulosController : ControllerBase
    {
        private static readonly Dictionary<string, string> Articulos = new()
        {
            ["A1"] = "Tornillo", ["A2"] = "Tuerca", ["A3"] = "Arandela", ["A4"] = "Clavo", ["A5"] = "Remache"
        };

        /// <summary>Orden de los listados</summary>
        public enum Orden
        {
            [EnumMember(Value = "asc")] Ascendente,
            [EnumMember(Value = "desc")] Descendente
        }

        /// <summary>Listado estándar de los artículos</summary>
        [HttpGet("STD/articulos")]
        public IEnumerable<string> ArticulosEstandar() => Articulos.Keys;

        /// <summary>Listado a medida de los artículos, con sus nombres</summary>
        [HttpGet("CUS/articulos")]
        public IDictionary<string, string> ArticulosAMedida() => Articulos;

        /// <summary>Un artículo por su código</summary>
        [HttpGet("articulos/{cod}")]
        public string Articulo(string cod)
            => Articulos.TryGetValue(cod, out string v_nombre) ? v_nombre : throw new NoExisteException($"No existe el artículo {cod}.");

        /// <summary>Nombres de los artículos, ordenados y limitados en número</summary>
        [HttpGet("nombres")]
        [Permisos("LEER_ARTICULOS")]
        [EnlaceDocumentacion("Listados de artículos", "https://dalrazo.example/doc/articulos")]
        public IEnumerable<string> Nombres([ModelBinder(typeof(EnumBinder<Orden>))] Orden orden, [ElementosLimitados] int elementos)
        {
            IEnumerable<string> v_nombres = orden == Orden.Ascendente ? Articulos.Values.Order() : Articulos.Values.OrderDescending();
            return v_nombres.Take(elementos);
        }

        /// <summary>Token de acceso de demostración, con el permiso LEER_ARTICULOS, para el usuario dado</summary>
        [HttpPost("token")]
        public string Token([FromServices] IServicioDeTokens p_servicioDeTokens, string usuario)
            => p_servicioDeTokens.GeneraTokenDeAcceso(Guid.NewGuid().ToString(), "ejemplo", (IdUsuario)usuario, Array.Empty<string>(), new[] { "LEER_ARTICULOS" });

        /// <summary>El idioma en que se atiende la petición</summary>
        [HttpGet("idioma")]
        public string Idioma([FromServices] IdiomaDePeticion p_idioma) => p_idioma.Cultura.Name;

        /// <summary>Devuelve el JSON recibido, leído como dinámico</summary>
        [HttpPost("eco")]
        public object Eco([FromBody] object cuerpo) => cuerpo;
    }
}
