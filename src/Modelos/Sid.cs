using System;
using System.Buffers.Binary;
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;

namespace Dalrazo.ComunesApi.Modelos
{
    /// <summary>Dalrazo.Api: Sesión de usuario. El sid sella, con AES-GCM y la llave de las sesiones, la cadena de sesión y su fecha de creación</summary>
    public class Sid
    {
        private const int LongitudNonce = 12;
        private const int LongitudEtiqueta = 16;

        /// <summary>Dalrazo.Api: La cadena de la sesión (Ej. SPYBD=usuario/password@bd;...)</summary>
        public string Cadena { get; }

        /// <summary>Dalrazo.Api: Abre un sid</summary>
        /// <param name="p_sid">El sid sellado</param>
        /// <param name="p_duracion">Duración de la sesión en minutos</param>
        /// <param name="p_llave">La llave secreta de las sesiones de usuario</param>
        /// <exception cref="UnauthorizedAccessException">Si el sid no se selló con esa llave o ha caducado</exception>
        public Sid(string p_sid, int p_duracion, string p_llave)
        {
            byte[] v_sellado, v_claro;
            try
            {
                v_sellado = Base64Url.DecodeFromChars(p_sid);
                v_claro = new byte[v_sellado.Length - LongitudNonce - LongitudEtiqueta];
                using AesGcm v_aes = new AesGcm(DameLlave(p_llave), LongitudEtiqueta);
                v_aes.Decrypt(v_sellado.AsSpan(0, LongitudNonce), v_sellado.AsSpan(LongitudNonce + LongitudEtiqueta), v_sellado.AsSpan(LongitudNonce, LongitudEtiqueta), v_claro);
            }
            catch (Exception v_ex) when (v_ex is FormatException or ArgumentException or OverflowException or CryptographicException)
            {
                throw new UnauthorizedAccessException("Sesión no válida.");
            }

            DateTimeOffset v_creacion = DateTimeOffset.FromUnixTimeSeconds(BinaryPrimitives.ReadInt64BigEndian(v_claro));
            if (v_creacion.AddMinutes(p_duracion) < DateTimeOffset.UtcNow)
                throw new UnauthorizedAccessException("Sesión caducada.");

            Cadena = Encoding.UTF8.GetString(v_claro, sizeof(long), v_claro.Length - sizeof(long));
        }

        /// <summary>Dalrazo.Api: Crea el sid de una sesión que empieza ahora, sellando su cadena con la llave de las sesiones</summary>
        /// <param name="p_cadena">La cadena de la sesión</param>
        /// <param name="p_llave">La llave secreta de las sesiones de usuario</param>
        public static string Crea(string p_cadena, string p_llave)
        {
            byte[] v_claro = new byte[sizeof(long) + Encoding.UTF8.GetByteCount(p_cadena)];
            BinaryPrimitives.WriteInt64BigEndian(v_claro, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
            Encoding.UTF8.GetBytes(p_cadena, 0, p_cadena.Length, v_claro, sizeof(long));

            byte[] v_sellado = new byte[LongitudNonce + LongitudEtiqueta + v_claro.Length];
            RandomNumberGenerator.Fill(v_sellado.AsSpan(0, LongitudNonce));
            using AesGcm v_aes = new AesGcm(DameLlave(p_llave), LongitudEtiqueta);
            v_aes.Encrypt(v_sellado.AsSpan(0, LongitudNonce), v_claro, v_sellado.AsSpan(LongitudNonce + LongitudEtiqueta), v_sellado.AsSpan(LongitudNonce, LongitudEtiqueta));
            return Base64Url.EncodeToString(v_sellado);
        }

        private static byte[] DameLlave(string p_llave) => SHA256.HashData(Encoding.UTF8.GetBytes(p_llave));
    }
}
