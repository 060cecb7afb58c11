/*
 * Stands in for Hubtel's HTTP API in tests: it records each request and answers from a queue,
 * first queued reply for the first request. Services() builds a provider in which every
 * factory-made HttpClient ends in this one handler instance. Each of the four registrations gets
 * its own credentials, so a recorded Authorization header shows which options a client used. Tests
 * must queue one Answer per expected call before making the calls. A request is recorded before
 * its answer is dequeued, so a call with nothing queued is still listed and then throws from
 * Queue.Dequeue.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Calsario.Hubtel.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;

namespace Calsario.Hubtel.Tests;

/// <summary>
/// Stands in for Hubtel's HTTP API as the primary handler of every Hubtel HttpClient: it records
/// each request the clients build and answers with the queued replies, in order.
/// </summary>
internal sealed class FakeHubtelApi : HttpMessageHandler
{
    /// <summary>
    /// Served in FIFO order, so the nth Answer call supplies the reply to the nth request sent.
    /// </summary>
    private readonly Queue<(HttpStatusCode Status, string Body)> _answers = new();

    /// <summary>
    /// Appended in send order; tests index into it by the order in which they made their calls.
    /// </summary>
    public List<Sent> Requests { get; } = [];

    /// <summary>
    /// Returns the same instance, so several replies can be chained in the order they will be
    /// consumed.
    /// </summary>
    public FakeHubtelApi Answer(string body, HttpStatusCode status = HttpStatusCode.OK)
    {
        _answers.Enqueue((status, body));
        return this;
    }

    /// <summary>The caller's wiring: the four registration extensions with settings pointing at this machine.</summary>
    public ServiceProvider Services()
    {
        var services = new ServiceCollection();
        // ConfigureHttpClientDefaults applies to every client registered through the factory, so
        // no call from any of the four packages can leave the process.
        services.ConfigureHttpClientDefaults(http => http.ConfigurePrimaryHttpMessageHandler(() => this));
        services.AddHubtelPayments(o =>
        {
            o.ApiKey = "pay-key";
            o.ApiSecret = "pay-secret";
            o.CollectionAccountNumber = "POS-1";
            o.CallbackUrl = new Uri("http://localhost/hooks/hubtel");
            o.InitiateEndpoint = new Uri("http://localhost/items/initiate");
            o.TransactionStatusEndpointTemplate = "http://localhost/transactions/{merchantAccountNumber}/status";
        });
        services.AddHubtelInvoicing(o =>
        {
            o.ApiId = "inv-id";
            o.ApiKey = "inv-key";
            o.CollectionAccountNumber = "POS-I";
            o.BaseAddress = new Uri("http://localhost/invoicing");
        });
        services.AddHubtelVerificationApi(o =>
        {
            o.ApiKey = "ver-key";
            o.ApiSecret = "ver-secret";
            o.CollectionAccountNumber = "POS-V";
            o.BaseAddress = new Uri("http://localhost/rnv/");
        });
        // No endpoints are set for transfers, so those requests go to the hosts the library
        // supplies itself, which the transfer tests assert.
        services.AddHubtelTransfers(o =>
        {
            o.ApiKey = "trf-key";
            o.ApiSecret = "trf-secret";
            o.CollectionAccountNumber = "POS-T";
            o.DisbursementAccountNumber = "DISB-1";
        });
        return services.BuildServiceProvider();
    }

    /// <summary>
    /// Builds the expected header text: "Basic " plus the Base64 of the UTF-8 bytes of
    /// "user:password", e.g. ("pay-key", "pay-secret") encodes "pay-key:pay-secret".
    /// </summary>
    public static string Basic(string user, string password) =>
        "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{user}:{password}"));

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Bodiless requests such as GETs are recorded as "{}" so the parse below always has JSON
        // to read.
        var body = request.Content is null ? "{}" : await request.Content.ReadAsStringAsync(cancellationToken);
        Requests.Add(new Sent(
            $"{request.Method} {request.RequestUri!.AbsoluteUri}",
            request.Headers.Authorization?.ToString(),
            JsonDocument.Parse(body).RootElement.Clone()));

        // Dequeue throws InvalidOperationException when no reply is queued; the request has
        // already been recorded at that point.
        var (status, answer) = _answers.Dequeue();
        return new HttpResponseMessage(status) { Content = new StringContent(answer, Encoding.UTF8, "application/json") };
    }

    public sealed record Sent(string Line, string? Auth, JsonElement Body)
    {
        /// <summary>
        /// GetProperty is case-sensitive and throws if the property is missing; a JSON number comes
        /// back as its raw text, so 150.50 reads "150.50" and 300 reads "300".
        /// </summary>
        public string? this[string name] => Body.GetProperty(name).ToString();
    }
}
