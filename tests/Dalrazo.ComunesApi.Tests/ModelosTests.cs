/*
 * Unit tests for model helpers. DeValorApi turns text into an enum value, Sid seals a connection
 * string with a key and reopens it only with the same key before it expires, and
 * TrataCadenaDeConexion splits "user/password@database" text. Every failure case is asserted by
 * exception type, with no message checks.
 */
using System.Runtime.Serialization;
using Dalrazo.ComunesApi.Atributos;
using Dalrazo.ComunesApi.Excepciones;
using Dalrazo.ComunesApi.Modelos;
using Dalrazo.ComunesApi.Utilidades;
using Xunit;

namespace Dalrazo.ComunesApi.Tests
{
    public class ModelosTests
    {
        /// <summary>
        /// Each member is found in a different way: Rojo through EnumMember, Verde through the
        /// obsolete ValorApi attribute, and Azul only by its own name.
        /// </summary>
        public enum Color
        {
            [EnumMember(Value = "rojo")] Rojo,
#pragma warning disable CS0618
            [ValorApi("verde")] Verde,
#pragma warning restore CS0618
            Azul
        }

        /// <summary>
        /// "VERDE" matching "verde" shows the lookup ignores case.
        /// </summary>
        [Theory]
        [InlineData("rojo", Color.Rojo)]
        [InlineData("VERDE", Color.Verde)]
        [InlineData("azul", Color.Azul)]
        public void DeValorApiBuscaPorEnumMemberValorApiONombre(string p_texto, Color p_esperado)
            => Assert.Equal(p_esperado, p_texto.DeValorApi<Color>());

        [Fact]
        public void DeValorApiRechazaUnTextoQueNoEsDelEnum()
        {
            // A near match or a trailing space is rejected, so no trimming or prefix matching is
            // done.
            Assert.Throws<ParametrosIncorrectosException>(() => "Rojo2".DeValorApi<Color>());
            Assert.Throws<ParametrosIncorrectosException>(() => "Rojo ".DeValorApi<Color>());
        }

        [Fact]
        public void ElSidSelladoConLaLlaveSeAbreConSuCadena()
        {
            string v_sid = Sid.Crea("SPYBD=pepe/secreto@bd1;IDIOMA=es", "llave");

            // The sealed text must not expose the password as plain text.
            Assert.DoesNotContain("secreto", v_sid);
            Assert.Equal("SPYBD=pepe/secreto@bd1;IDIOMA=es", new Sid(v_sid, 10, "llave").Cadena);
        }

        [Fact]
        public void ElSidConOtraLlaveAlteradoOCaducadoNoAutoriza()
        {
            string v_sid = Sid.Crea("SPYBD=pepe/secreto@bd1", "llave");
            char v_ultimo = v_sid[^1];
            // The last character is replaced with 'A', or with 'B' when it already is 'A', so the
            // string always changes.
            string v_alterado = v_sid[..^1] + (v_ultimo == 'A' ? 'B' : 'A');

            Assert.Throws<UnauthorizedAccessException>(() => new Sid(v_sid, 10, "otra"));
            Assert.Throws<UnauthorizedAccessException>(() => new Sid(v_alterado, 10, "llave"));
            Assert.Throws<UnauthorizedAccessException>(() => new Sid("no es un sid", 10, "llave"));
            // A duration of -1 makes even a freshly created sid count as expired.
            Assert.Throws<UnauthorizedAccessException>(() => new Sid(v_sid, -1, "llave"));
        }

        [Theory]
        [InlineData("pepe/secreto@bd1", "pepe", "secreto", "bd1")]
        [InlineData("pepe/@//host:1521/srv", "pepe", "", "//host:1521/srv")]
        [InlineData("pepe@bd1", null, null, null)]
        [InlineData("", null, null, null)]
        public void TrataCadenaDeConexionSeparaUsuarioPasswordYBd(string p_cadena, string p_usuario, string p_password, string p_bd)
        {
            UtilidadesDeConexionOracle.TrataCadenaDeConexion(p_cadena, out string v_usuario, out string v_password, out string v_bd);

            Assert.Equal((p_usuario, p_password, p_bd), (v_usuario, v_password, v_bd));
        }
    }
}
