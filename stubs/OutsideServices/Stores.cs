// Part of the outside-servers stand-in (see Program.cs): the SMTP server that keeps mail as .eml
// files, and the per-recipient log of SMS and WhatsApp messages.
using System.Buffers;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using MimeKit;
using SmtpServer;
using SmtpServer.Protocol;
using SmtpServer.Storage;

namespace OutsideServices;

/// <summary>SMTP on loopback; every message is written whole to its own .eml file.</summary>
internal sealed class MailServer(string folder, int port) : BackgroundService
{
    protected override Task ExecuteAsync(CancellationToken stoppingToken)
    {
        var options = new SmtpServerOptionsBuilder()
            .ServerName("localhost")
            .Endpoint(endpoint => endpoint.Endpoint(new IPEndPoint(IPAddress.Loopback, port)))
            .Build();
        var services = new SmtpServer.ComponentModel.ServiceProvider();
        services.Add(new EmlStore(folder));
        return new SmtpServer.SmtpServer(options, services).StartAsync(stoppingToken);
    }

    /// <summary>The kept messages, oldest first, to one address when <paramref name="to"/> is given.</summary>
    public static IEnumerable<object> Read(string folder, string? to) =>
        new DirectoryInfo(folder).GetFiles("*.eml").OrderBy(f => f.Name).Select(f => (File: f, Message: MimeMessage.Load(f.FullName)))
            .Where(m => to is null || m.Message.To.Mailboxes.Concat(m.Message.Cc.Mailboxes).Concat(m.Message.Bcc.Mailboxes)
                .Any(a => string.Equals(a.Address, to, StringComparison.OrdinalIgnoreCase)))
            .Select(m => new
            {
                file = m.File.Name,
                from = m.Message.From.Mailboxes.FirstOrDefault()?.Address,
                to = m.Message.To.Mailboxes.Select(a => a.Address),
                subject = m.Message.Subject,
                text = m.Message.TextBody,
                html = m.Message.HtmlBody,
                attachments = m.Message.Attachments.OfType<MimePart>().Select(a => a.FileName),
            })
            .ToList();

    private sealed class EmlStore(string folder) : MessageStore
    {
        public override async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
        {
            var name = $"{DateTime.UtcNow:yyyyMMddHHmmssfffffff}-{Guid.NewGuid():N}.eml";
            await using var file = File.Create(Path.Combine(folder, name));
            foreach (var segment in buffer)
                await file.WriteAsync(segment, cancellationToken);
            return SmtpResponse.Ok;
        }
    }
}

/// <summary>Messages kept one JSON object a line, each with its recipient, id and time.</summary>
internal sealed class MessageLog
{
    private readonly string _path;
    private readonly List<JsonObject> _messages = [];

    public MessageLog(string path)
    {
        _path = path;
        if (File.Exists(path))
            _messages.AddRange(File.ReadLines(path).Where(l => l.Length > 0).Select(l => JsonNode.Parse(l)!.AsObject()));
    }

    public int Count { get { lock (_messages) return _messages.Count; } }

    public JsonObject Add(string to, JsonObject message)
    {
        message["to"] = to;
        message["id"] = Guid.NewGuid().ToString("N");
        message["at"] = DateTimeOffset.UtcNow;
        lock (_messages)
        {
            _messages.Add(message);
            File.AppendAllText(_path, message.ToJsonString() + "\n");
        }
        return message;
    }

    public List<JsonNode> Read(string? to)
    {
        lock (_messages)
            return _messages.Where(m => to is null || m["to"]?.ToString() == to).Select(m => m.DeepClone()).ToList();
    }
}
