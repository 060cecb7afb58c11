/*
 * Checks the registered email sender end to end against a minimal SMTP server that the tests run
 * in process. Each test builds the sender from in-memory settings through Sender, starts an
 * SmtpListener whose Received task is already serving when the constructor returns, calls
 * SendAsync, and then awaits Received for the raw client commands and the message text. ClosedPort
 * supplies a loopback port that refuses connections, which drives the fallback and failure cases.
 * Decoded undoes the body's transfer encodings so its text can be searched.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using EvvoRix.Email;
using Microsoft.Extensions.DependencyInjection;

namespace EvvoRix.Tests;

/// <summary>
/// SmtpEmailSender as AddRenvovexEmail registers it, delivering to a small SMTP listener the test
/// opens on 127.0.0.1.
/// </summary>
public class SmtpEmailSenderTests
{
    [Fact]
    public async Task Sends_the_message_with_its_images_and_attachment_to_the_primary_server()
    {
        using var server = new SmtpListener();

        await Sender(("ResendSettings:Host", "127.0.0.1"), ("ResendSettings:Port", server.Port.ToString()))
            .SendAsync("ama@example.org", "Ama Mensah", "Your code", AssessEmails.LoginCodeHtml("Ama", "482913"),
                attachments: [new EmailAttachment("ticket.pdf", "application/pdf", [1, 2, 3])]);

        var message = await server.Received;
        // No sender address is configured here, so the envelope shows the address the sender falls
        // back to by default.
        Assert.Contains("MAIL FROM:<hello@renvovex.com>", message.Envelope);
        Assert.Contains("RCPT TO:<ama@example.org>", message.Envelope);
        Assert.Contains("Subject: Your code", message.Data);
        // The optional quotes accept the display name whether or not the client quotes it.
        Assert.Matches("To: \"?Ama Mensah\"? <ama@example.org>", message.Data);
        // The code sits in an encoded body part, so it only matches after Decoded.
        Assert.Contains("482913", Decoded(message.Data));
        Assert.Contains("Content-ID: <renvovex-wordmark>", message.Data);
        Assert.Contains("Content-ID: <social-linkedin>", message.Data);
        Assert.Contains("ticket.pdf", message.Data);
    }

    [Fact]
    public async Task Falls_back_to_the_second_provider_when_the_primary_refuses()
    {
        using var server = new SmtpListener();

        // The primary port refuses the connection, so delivery only reaches the listener through
        // the MailTrapSettings section.
        await Sender(
                ("ResendSettings:Host", "127.0.0.1"), ("ResendSettings:Port", SmtpListener.ClosedPort().ToString()),
                ("MailTrapSettings:Host", "127.0.0.1"), ("MailTrapSettings:Port", server.Port.ToString()),
                ("MailTrapSettings:EnableSsl", "false"), ("MailTrapSettings:FromEmail", "fallback@renvovex.test"))
            .SendAsync("kofi@example.org", "", "Receipt", "<p>Paid GHS 40.00</p>");

        var message = await server.Received;
        Assert.Contains("MAIL FROM:<fallback@renvovex.test>", message.Envelope);
        // An empty display name leaves a bare address in the To header.
        Assert.Contains("To: kofi@example.org", message.Data);
    }

    [Fact]
    public async Task A_failed_send_is_swallowed_when_no_fallback_is_set()
    {
        var sender = Sender(("ResendSettings:Host", "127.0.0.1"), ("ResendSettings:Port", SmtpListener.ClosedPort().ToString()));

        // Passes simply by returning, since a refused connection with no fallback must not throw.
        await sender.SendAsync("kofi@example.org", "Kofi", "Receipt", "<p>Paid</p>");
    }

    private static IEmailSender Sender(params (string, string)[] settings)
    {
        var (services, configuration) = new FakeApi().Services(settings);
        services.AddRenvovexEmail(configuration);
        // Resolves from a scope, the way a request would.
        return services.BuildServiceProvider().CreateScope().ServiceProvider.GetRequiredService<IEmailSender>();
    }

    /// <summary>The message text with quoted-printable and base64 text parts decoded.</summary>
    private static string Decoded(string data)
    {
        // Drops soft line breaks, then turns each =XX uppercase hex pair into one character; for
        // example "48=\r\n29=31" becomes "48291" followed by the character for 0x31.
        var qp = Regex.Replace(data.Replace("=\r\n", ""), "=([0-9A-F]{2})", m => ((char)Convert.ToByte(m.Groups[1].Value, 16)).ToString());
        // Picks up only text/html parts sent as base64, joining their wrapped lines before
        // decoding them as UTF-8.
        var base64 = Regex.Matches(data, @"Content-Type: text/html[^\r]*\r\nContent-Transfer-Encoding: base64\r\n\r\n([A-Za-z0-9+/=\r\n]+)")
            .Select(m => Encoding.UTF8.GetString(Convert.FromBase64String(m.Groups[1].Value.Replace("\r\n", ""))));
        // Both readings are appended because callers only search the result with Contains.
        return qp + string.Concat(base64);
    }

    /// <summary>Accepts one SMTP session on 127.0.0.1 and hands back what it was sent.</summary>
    private sealed class SmtpListener : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS pick a free port, read back through Port.
        /// </summary>
        private readonly TcpListener _listener = new(IPAddress.Loopback, 0);

        public SmtpListener()
        {
            _listener.Start();
            // Starts serving before any test code connects; Received completes once the session
            // ends.
            Received = ServeAsync();
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public Task<(string Envelope, string Data)> Received { get; }

        /// <summary>A loopback port with nothing listening on it.</summary>
        public static int ClosedPort()
        {
            // Binds to a free port and releases it at once, so a connection there is refused
            // unless something else takes the port first.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task<(string, string)> ServeAsync()
        {
            // Without the timeout, a sender that never connects would hang the test instead of
            // failing it.
            using var client = await _listener.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(30));
            using var stream = client.GetStream();
            using var reader = new StreamReader(stream, Encoding.ASCII);
            using var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
            var envelope = new StringBuilder();
            var data = new StringBuilder();
            // SMTP clients wait for this greeting before sending any command.
            await writer.WriteLineAsync("220 localhost ready");
            while (await reader.ReadLineAsync() is { } line)
            {
                // Every command line, including DATA and QUIT, is kept so tests can look for MAIL
                // FROM and RCPT TO.
                envelope.AppendLine(line);
                var verb = line.Split(' ')[0].ToUpperInvariant();
                if (verb == "DATA")
                {
                    await writer.WriteLineAsync("354 end with <CRLF>.<CRLF>");
                    // ReadLineAsync strips line endings, so CRLF is added back, which Decoded's
                    // patterns depend on.
                    while (await reader.ReadLineAsync() is { } dataLine && dataLine != ".")
                        data.Append(dataLine).Append("\r\n");
                    await writer.WriteLineAsync("250 queued");
                }
                else if (verb == "QUIT")
                {
                    await writer.WriteLineAsync("221 bye");
                    break;
                }
                else
                {
                    // A single-line EHLO reply lists no extensions.
                    await writer.WriteLineAsync(verb == "EHLO" ? "250 localhost" : "250 OK");
                }
            }

            return (envelope.ToString(), data.ToString());
        }

        public void Dispose() => _listener.Stop();
    }
}
