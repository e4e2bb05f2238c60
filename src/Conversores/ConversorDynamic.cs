/*
 * Converts between JSON and loosely typed .NET values for System.Text.Json. Read walks the tokens
 * recursively through LeeValor, LeeObjeto and LeeArray, skipping comments between tokens. It turns
 * objects into ExpandoObject instances, arrays into object arrays, and scalars into bool, int,
 * long, double, DateTime or string. Write works the other way, dispatching on each value's runtime
 * type and recursing into dictionaries, enumerables, ExpandoObject instances and the public
 * members of any other object.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dalrazo.ComunesApi.Conversores
{
    public class ConversorDynamic : JsonConverter<Object>
    {
        public override object Read(ref Utf8JsonReader p_lector, Type p_tipoDestino, JsonSerializerOptions p_opciones)
        {
            // When the options allow comments, the reader may start on a comment token, so
            // comments are skipped before LeeValor inspects the token type.
            SaltaComentarios(ref p_lector);

            return LeeValor(ref p_lector, "");
        }

        private static bool SiguienteToken(ref Utf8JsonReader p_lector)
        {
            if (!p_lector.Read()) return false;

            return SaltaComentarios(ref p_lector);
        }

        /// <summary>
        /// Returns false only if the input ends while stepping past comments, and returns true when
        /// the current token is already a non-comment token.
        /// </summary>
        private static bool SaltaComentarios(ref Utf8JsonReader p_lector)
        {
            while (p_lector.TokenType == JsonTokenType.Comment)
                if (!p_lector.Read())
                    return false;
            return true;
        }

        /// <summary>
        /// Each branch leaves the reader on the last token of its value, which is where the
        /// converter contract expects Read to stop; objects and arrays recurse through LeeObjeto
        /// and LeeArray.
        /// </summary>
        private object LeeValor(ref Utf8JsonReader p_lector, string p_ruta)
        {
            switch (p_lector.TokenType)
            {
                case JsonTokenType.Null:
                    return null;
                case JsonTokenType.True:
                    return true;
                case JsonTokenType.False:
                    return false;
                case JsonTokenType.Number:
                    {
                        // Numbers are narrowed to the first type that fits: 42 becomes int,
                        // 3000000000 exceeds Int32 and becomes long, and 1.5 fails both integer
                        // reads and becomes double.
                        if (p_lector.TryGetInt32(out int valI))
                        {
                            return valI;
                        }
                        if (p_lector.TryGetInt64(out long valL))
                        {
                            return valL;
                        }
                        return p_lector.GetDouble();
                    }
                case JsonTokenType.String:
                    {
                        // Text in an ISO 8601 date format comes back as DateTime, and any other
                        // text stays a string.
                        if (p_lector.TryGetDateTime(out DateTime fecha))
                        {
                            return fecha;
                        }
                        return p_lector.GetString();
                    }
                case JsonTokenType.StartObject:
                    return LeeObjeto(ref p_lector, p_ruta);
                case JsonTokenType.StartArray:
                    return LeeArray(ref p_lector, p_ruta);
                default:
                    throw new NotSupportedException();
            }
        }

        private object LeeObjeto(ref Utf8JsonReader p_lector, string p_ruta)
        {
            var obj = new ExpandoObject();

            // Moves off StartObject onto the first property name, or straight onto EndObject for
            // an empty object {}.
            SiguienteToken(ref p_lector);

            while (p_lector.TokenType != JsonTokenType.EndObject)
            {
                if (p_lector.TokenType != JsonTokenType.PropertyName)
                    throw new JsonException();
                String nombre = p_lector.GetString();

                SiguienteToken(ref p_lector);
                Object valor = LeeValor(ref p_lector, p_ruta + "/" + nombre);
                // ExpandoObject refuses a repeated name, so an object that has the same key twice
                // throws JsonException.
                if (!obj.TryAdd(nombre, valor))
                    throw new JsonException();

                // After LeeValor the reader sits on the value's last token, so one more step
                // reaches the next property name or EndObject.
                SiguienteToken(ref p_lector);
            }
            return obj;
        }

        /// <summary>
        /// Returns the elements as object[], so an empty array [] yields a zero-length array.
        /// </summary>
        private object LeeArray(ref Utf8JsonReader p_lector, string p_ruta)
        {
            var lista = new List<Object>();
            int k = 0;

            SiguienteToken(ref p_lector);

            while (p_lector.TokenType != JsonTokenType.EndArray)
            {
                Object valor = LeeValor(ref p_lector, $"{p_ruta}[{k}]");
                lista.Add(valor);
                ++k;

                SiguienteToken(ref p_lector);
            }

            return lista.ToArray();
        }

        public override void Write(Utf8JsonWriter p_escritor, Object p_valor, JsonSerializerOptions p_opciones)
        {
            if (p_valor == null)
            {
                p_escritor.WriteNullValue();
            }
            else
            {
                // Case order matters: string is itself IEnumerable and must be matched before the
                // enumerable branch, or it would be written as an array of characters.
                switch (p_valor)
                {
                    // These types go through JsonSerializer with their runtime type, so converters
                    // in p_opciones, such as a string enum converter, decide their format.
                    case Enum or Guid or TimeSpan or DateTimeOffset:
                        JsonSerializer.Serialize(p_escritor, p_valor, p_valor.GetType(), p_opciones);
                        break;
                    // Each primitive case fetches the converter that p_opciones holds for that
                    // exact type, so custom converters for these types are honoured.
                    case bool val:
                        ((JsonConverter<bool>)p_opciones.GetConverter(typeof(bool))).Write(p_escritor, val, p_opciones);
                        break;
                    case String val:
                        ((JsonConverter<String>)p_opciones.GetConverter(typeof(String))).Write(p_escritor, val, p_opciones);
                        break;
                    case short val:
                        ((JsonConverter<short>)p_opciones.GetConverter(typeof(short))).Write(p_escritor, val, p_opciones);
                        break;
                    case int val:
                        ((JsonConverter<int>)p_opciones.GetConverter(typeof(int))).Write(p_escritor, val, p_opciones);
                        break;
                    case long val:
                        ((JsonConverter<long>)p_opciones.GetConverter(typeof(long))).Write(p_escritor, val, p_opciones);
                        break;
                    case float val:
                        ((JsonConverter<float>)p_opciones.GetConverter(typeof(float))).Write(p_escritor, val, p_opciones);
                        break;
                    case double val:
                        ((JsonConverter<double>)p_opciones.GetConverter(typeof(double))).Write(p_escritor, val, p_opciones);
                        break;
                    case decimal val:
                        ((JsonConverter<decimal>)p_opciones.GetConverter(typeof(decimal))).Write(p_escritor, val, p_opciones);
                        break;
                    case DateTime val:
                        ((JsonConverter<DateTime>)p_opciones.GetConverter(typeof(DateTime))).Write(p_escritor, val, p_opciones);
                        break;
                    // ExpandoObject also enumerates as key/value pairs, so this guard sends it to
                    // its own branch below.
                    case System.Collections.IEnumerable lista when lista is not ExpandoObject:
                        var tipoLista = lista.GetType();
                        // Only the generic Dictionary<,> type becomes a JSON object; every other
                        // enumerable, including the object[] that Read produces, is written as an
                        // array.
                        if (tipoLista.IsGenericType && tipoLista.GetGenericTypeDefinition() == typeof(Dictionary<,>))
                        {
                            p_escritor.WriteStartObject();
                            // dynamic is used because the key and value types are not known
                            // statically; a key that is not a string throws JsonException.
                            foreach (dynamic elem in lista)
                            {
                                if (elem.Key.GetType() != typeof(String))
                                    throw new JsonException();
                                p_escritor.WritePropertyName(elem.Key);
                                Write(p_escritor, elem.Value, p_opciones);
                            }
                            p_escritor.WriteEndObject();
                        }
                        else
                        {
                            p_escritor.WriteStartArray();
                            foreach (var elem in lista)
                            {
                                Write(p_escritor, elem, p_opciones);
                            }
                            p_escritor.WriteEndArray();
                        }
                        break;
                    case ExpandoObject objExpando:
                        p_escritor.WriteStartObject();
                        foreach (KeyValuePair<String, Object> par in objExpando)
                        {
                            p_escritor.WritePropertyName(par.Key);
                            Write(p_escritor, par.Value, p_opciones);
                        }
                        p_escritor.WriteEndObject();
                        break;
                    default:
                        // Any other object becomes a JSON object holding its public instance
                        // properties followed by its public instance fields, and each value is
                        // written recursively.
                        p_escritor.WriteStartObject();
                        var tipoObj = p_valor.GetType();
                        var propiedades = from v in tipoObj.GetProperties(BindingFlags.Public | BindingFlags.Instance) select new { v.Name, Value = v.GetValue(p_valor) };
                        var campos = from v in tipoObj.GetFields(BindingFlags.Public | BindingFlags.Instance) select new { v.Name, Value = v.GetValue(p_valor) };
                        var valores = propiedades.Concat(campos);
                        foreach (var elem in valores)
                        {
                            p_escritor.WritePropertyName(elem.Name);
                            Write(p_escritor, elem.Value, p_opciones);
                        }
                        p_escritor.WriteEndObject();
                        break;
                }
            }
        }
    }
}
