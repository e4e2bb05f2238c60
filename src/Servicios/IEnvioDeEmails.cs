/*
 * Sends one HTML email per call over SMTP, using the configured host, port and optional login. A
 * new client connection is opened and closed for each message.
 */
#nullable enable

using MailKit.Net.Smtp;
using MailKit.Security;
using Microsoft.Extensions.Options;
using MimeKit;
using Dalrazo.ComunesApi.Configuracion;
using Dalrazo.ComunesApi.Modelos;

namespace Dalrazo.ComunesApi.Servicios
{
    public interface IEnvioDeEmails
    {
        void Envia(Email p_de, Email p_a, string p_asunto, string p_html);
    }

    public class EnvioDeEmails : IEnvioDeEmails
    {
        readonly OpcionesDeEnvioDeEmails opciones;

        public EnvioDeEmails(IOptions<OpcionesDeEnvioDeEmails> p_opciones)
        {
            opciones = p_opciones.Value;
        }

        public void Envia(Email p_de, Email p_a, string p_asunto, string p_html)
        {
            MimeMessage v_mensaje = new MimeMessage();

            // Both Email values are parsed through their ToString form. An unparseable address
            // throws before any connection is made.
            v_mensaje.From.Add(MailboxAddress.Parse(p_de.ToString()));
            v_mensaje.To.Add(MailboxAddress.Parse(p_a.ToString()));
            v_mensaje.Subject = p_asunto;
            v_mensaje.Body = new TextPart(MimeKit.Text.TextFormat.Html) { Text = p_html };

            using (var v_cliente = new SmtpClient())
            {
                // Upgrades to TLS only when the server offers STARTTLS; otherwise the session
                // stays unencrypted.
                v_cliente.Connect(opciones.Host, opciones.Puerto, SecureSocketOptions.StartTlsWhenAvailable);

                // Login is skipped when no user is configured.
                if (!string.IsNullOrEmpty(opciones.Usuario))
                    v_cliente.Authenticate(opciones.Usuario, opciones.Password);

                v_cliente.Send(v_mensaje);
                // Passing true sends QUIT. Any earlier exception propagates, and the using block
                // still disposes the client.
                v_cliente.Disconnect(true);
            }
        }
    }
}
