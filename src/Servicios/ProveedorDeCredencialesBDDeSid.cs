/*
 * Derives database credentials from the current Sid. Its Cadena is split on ';' into key/value
 * entries, with values typed as int, double, bool, DateTime or string, and the SPYBD entry is read
 * as an Oracle connection string giving user, password and database. Parsing failures become
 * UnauthorizedAccessException, and a missing or non-text SPYBD throws InvalidOperationException.
 */
#nullable enable

using Dalrazo.ComunesApi.Modelos;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrazo.ComunesApi.Servicios
{
    public class ProveedorDeCredencialesBDDeSid : IProveedorDeCredencialesBD<ICredencialesBD>
    {
        readonly IProveedorDeSid proveedorDeSid;

        public ProveedorDeCredencialesBDDeSid(IProveedorDeSid p_proveedorDeSid)
        {
            proveedorDeSid = p_proveedorDeSid;
        }

        public ICredencialesBD? DameCredencialesBD()
        {
            Sid v_sid = proveedorDeSid.DameSid();

            IDictionary<string,object> v_sidTraducido;
            try
            {
                // A null Sid or Cadena fails inside this try and becomes the unauthorized error.
                // Entries with a null value are dropped, such as an empty piece from a trailing
                // ';' or a bare name like "debug". Keys ignore case, so duplicates make
                // ToDictionary throw: "SPYBD=a;spybd=b" does, and so does "1;2", where both
                // numbers are keyed "". That exception also becomes the unauthorized error.
                v_sidTraducido =
                    v_sid.Cadena
                    .Split(';')
                    .Select(p_elemento => TratarElementoCadena(p_elemento))
                    .Where(p_elemento => p_elemento.Value != null)
                    .ToDictionary(p_elemento => p_elemento.Key, p_elemento => p_elemento.Value, StringComparer.OrdinalIgnoreCase);
            }
            catch
            {
                throw new UnauthorizedAccessException("Conexion denegada; token incorrecto.");
            }

            if (!v_sidTraducido.TryGetValue("SPYBD", out object? v_cadena))
                throw new InvalidOperationException();

            // A value that parsed as a number, bool or date, such as "SPYBD=42", is rejected here.
            if (v_cadena is not string v_cadenaTratada)
                throw new InvalidOperationException();

            // Only the database part is required; a null or empty one is refused as unauthorized.
            UtilidadesDeConexionOracle.TrataCadenaDeConexion(v_cadenaTratada, out string? v_usuario, out string? v_password, out string? v_bd);
            if (string.IsNullOrEmpty(v_bd))
                throw new UnauthorizedAccessException("Conexión incorrecta.");

            ICredencialesBD v_credenciales =
                new CredencialesBD
                {
                    Usuario = v_usuario,
                    Password = v_password,
                    BaseDeDatos = v_bd
                }
            ;

            return v_credenciales;
        }

        /// <summary>
        /// Splits on the first '='. "a=b" gives ("a", "b") and "=b" gives ("", "b"). "a=" and "a"
        /// give a name with no value, while "" and "=" give ("", null).
        /// </summary>
        private static KeyValuePair<string, object> TratarElementoCadena(string p_elemento)
        {
            string v_atributo;
            string v_valor;
            int v_indice = p_elemento.IndexOf('=');
            if (v_indice == -1)
            {
                v_atributo = p_elemento;
                v_valor = null;
            }
            else
            {
                if (v_indice == 0)
                {
                    v_atributo = "";

                    if (v_indice < p_elemento.Length - 1)
                        v_valor = p_elemento[1..];
                    else
                        v_valor = null;
                }
                else if (v_indice == p_elemento.Length - 1)
                {
                    v_atributo = p_elemento[..v_indice];
                    v_valor = null;
                }
                else
                {
                    v_atributo = p_elemento[..v_indice];
                    v_valor = p_elemento[(v_indice + 1)..];
                }
            }

            // A name with no value stays a name only if it is a letter followed by letters or
            // digits. Anything else becomes a keyless value: "debug" gives ("debug", null), "123"
            // gives ("", 123), "a-b" gives ("", "a-b") and "1=" gives ("", 1).
            if (!string.IsNullOrEmpty(v_atributo) && v_valor == null)
            {
                object? v_posibleValor = ObtenerValor(v_atributo);
                if (v_posibleValor is not string)
                {
                    v_valor = v_atributo;
                    v_atributo = "";
                }
                else
                {
                    bool v_esLetraYnumeros =
                        char.IsLetter(v_atributo[0])
                        &&
                        v_atributo
                        .Skip(1)
                        .All(p_caracter => char.IsLetterOrDigit(p_caracter))
                    ;

                    if (!v_esLetraYnumeros)
                    {
                        v_valor = v_atributo;
                        v_atributo = "";
                    }
                }
            }

            if (v_valor == null)
                return new KeyValuePair<string, object>(v_atributo, null);

            return new KeyValuePair<string, object>(v_atributo, ObtenerValor(v_valor));
        }

        /// <summary>
        /// Tries int, then double, then bool, then DateTime, all with the current culture, and
        /// otherwise keeps the text. "7" gives 7, "TRUE" gives true, and "7.5" gives 7.5 only where
        /// '.' is the decimal separator.
        /// </summary>
        private static object ObtenerValor(string p_textoValor)
        {
            object v_valor;
            if (int.TryParse(p_textoValor, out int v_valorEntero))
                v_valor = v_valorEntero;
            else
            {
                if (double.TryParse(p_textoValor, out double v_valorDoble))
                    v_valor = v_valorDoble;
                else
                {
                    if (bool.TryParse(p_textoValor, out bool v_valorBooleano))
                        v_valor = v_valorBooleano;
                    else
                    {
                        if (DateTime.TryParse(p_textoValor, out DateTime v_valorDateTime))
                            v_valor = v_valorDateTime;
                        else
                            v_valor = p_textoValor;
                    }
                }
            }

            return v_valor;
        }
    }
}
