// Stand-in for the maker's Dalrazo.Net library (it can't be had): PeticionRest.Invoca, the one member
// that the library calls, sending the request with HttpClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;

namespace Dalrazo.Net
{
    /// <summary>Peticiones REST síncronas.</summary>
    public static class PeticionRest
    {
        private static readonly HttpClient cliente = new HttpClient();

        /// <summary>Envía la petición y devuelve el cuerpo de la respuesta; una respuesta que no es de éxito lanza <see cref="HttpRequestException"/>.</summary>
        public static string Invoca(string p_metodo, string p_uri, IDictionary<string, string> p_cabeceras, string p_cuerpo)
        {
            using HttpRequestMessage v_peticion = new HttpRequestMessage(new HttpMethod(p_metodo), p_uri);
            string v_tipoDeContenido = "text/plain";
            foreach (KeyValuePair<string, string> v_cabecera in p_cabeceras)
            {
                if (v_cabecera.Key.Equals("content-type", StringComparison.OrdinalIgnoreCase))
                    v_tipoDeContenido = v_cabecera.Value;
                else
                    v_peticion.Headers.TryAddWithoutValidation(v_cabecera.Key, v_cabecera.Value);
            }
            if (!string.IsNullOrEmpty(p_cuerpo))
                v_peticion.Content = new StringContent(p_cuerpo, Encoding.UTF8, v_tipoDeContenido);

            using HttpResponseMessage v_respuesta = cliente.Send(v_peticion);
            v_respuesta.EnsureSuccessStatusCode();
            using StreamReader v_lector = new StreamReader(v_respuesta.Content.ReadAsStream());
            return v_lector.ReadToEnd();
        }
    }
}
