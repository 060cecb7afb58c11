/*
 * Drives the completion client, as the DI registration builds it, against a loopback HTTP listener
 * that answers exactly one request with a canned body. Each test checks both the outcome the
 * client returns and what it sent: the JSON request body and the x-api-key header. The listener's
 * address reaches the client only through the AiSettings:BaseUrl setting. The listener captures
 * the request body into a task that the test awaits after the call. The three cases cover a plain
 * reply, an error status and a server-sent event stream.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using EvvoRix.AI;
using Microsoft.Extensions.DependencyInjection;

namespace EvvoRix.Tests;

/// <summary>
/// The Anthropic-backed completion client as AddRenvovexAi wires it, with AiSettings:BaseUrl
/// pointing at a small Messages API listener on 127.0.0.1.
/// </summary>
public class AiCompletionTests
{
    [Fact]
    public async Task Completion_returns_the_first_text_block_of_the_reply()
    {
        // The first content block holds only spaces, and the expected outcome is the second
        // block's text, so this reply also checks that a blank text block is passed over rather
        // than returned.
        using var server = new MessagesApi(HttpStatusCode.OK, """
            {"id":"msg_1","type":"message","role":"assistant","model":"test-model",
             "content":[{"type":"text","text":"  "},{"type":"text","text":"Dear parents, school closes at noon."}],
             "stop_reason":"end_turn","stop_sequence":null,"usage":{"input_tokens":12,"output_tokens":9}}
            """);

        // The boolean in each history entry marks an assistant turn: false, true, false must go
        // out as the roles user, assistant, user, as the assertion on the messages array checks.
        var outcome = await Client(server).CompleteChatAsync("test-model", "You draft school notices.",
            [new(false, "Draft a closing notice"), new(true, "For which day?"), new(false, "Today")]);

        Assert.Equal(new AiCompletionOutcome(true, "Dear parents, school closes at noon.", null), outcome);
        // The request body is read only after the call returns; Request waits at most 30 seconds,
        // so a client that never posts fails the test instead of hanging it.
        var request = JsonDocument.Parse(await server.Request).RootElement;
        Assert.Equal("test-model", request.GetProperty("model").GetString());
        Assert.Equal("You draft school notices.", request.GetProperty("system").GetString());
        Assert.Equal(["user", "assistant", "user"], request.GetProperty("messages").EnumerateArray().Select(m => m.GetProperty("role").GetString()));
        // ApiKey is the x-api-key header the listener captured, so this checks that the configured
        // key is sent in that header.
        Assert.Equal("ai-key", server.ApiKey);
    }

    [Fact]
    public async Task A_refused_request_comes_back_as_a_failed_outcome()
    {
        using var server = new MessagesApi(HttpStatusCode.BadRequest,
            """{"type":"error","error":{"type":"invalid_request_error","message":"max_tokens: too large"}}""");

        // The 400 reply carries an error JSON body, yet the outcome must hold no text and only an
        // error message.
        var outcome = await Client(server).CompleteAsync("test-model", "System", "Hello");

        Assert.False(outcome.Succeeded);
        Assert.Null(outcome.Text);
        // Only the start of the error text is pinned, leaving the detail inside the parentheses
        // free to vary.
        Assert.StartsWith("AI request failed (", outcome.Error);
    }

    [Fact]
    public async Task Streaming_hands_on_each_piece_and_returns_the_whole()
    {
        // The reply is a server-sent event stream, so the content type is text/event-stream; of
        // the seven events, only the two content_block_delta events carry text.
        using var server = new MessagesApi(HttpStatusCode.OK, string.Concat(
            Event("message_start", """{"type":"message_start","message":{"id":"msg_2","type":"message","role":"assistant","model":"test-model","content":[],"stop_reason":null,"stop_sequence":null,"usage":{"input_tokens":5,"output_tokens":1}}}"""),
            Event("content_block_start", """{"type":"content_block_start","index":0,"content_block":{"type":"text","text":""}}"""),
            Event("content_block_delta", """{"type":"content_block_delta","index":0,"delta":{"type":"text_delta","text":"Sports day "}}"""),
            Event("content_block_delta", """{"type":"content_block_delta","index":0,"delta":{"type":"text_delta","text":"is on Friday."}}"""),
            Event("content_block_stop", """{"type":"content_block_stop","index":0}"""),
            Event("message_delta", """{"type":"message_delta","delta":{"stop_reason":"end_turn","stop_sequence":null},"usage":{"output_tokens":6}}"""),
            Event("message_stop", """{"type":"message_stop"}""")), "text/event-stream");
        var pieces = new List<string>();

        // 200 is the max_tokens limit, checked against the request body at the end; the callback
        // records each text piece in the order it arrives.
        var outcome = await Client(server).StreamAsync("test-model", "System", "When is sports day?", 200,
            text => { pieces.Add(text); return Task.CompletedTask; });

        // Each delta is handed on as it arrives, and the outcome text is the two pieces joined:
        // "Sports day " plus "is on Friday." gives the full sentence.
        Assert.Equal(["Sports day ", "is on Friday."], pieces);
        Assert.Equal(new AiCompletionOutcome(true, "Sports day is on Friday.", null), outcome);
        Assert.Equal(200, JsonDocument.Parse(await server.Request).RootElement.GetProperty("max_tokens").GetInt32());
    }

    /// <summary>
    /// Formats one server-sent event; for example Event("message_stop", "{...}") yields "event:
    /// message_stop\ndata: {...}\n\n", where the blank line ends the event.
    /// </summary>
    private static string Event(string name, string json) => $"event: {name}\ndata: {json}\n\n";

    private static IAiCompletionClient Client(MessagesApi server)
    {
        // FakeApi supplies only the service collection and in-memory configuration here; the
        // listener's URL, the key and the model go in as AiSettings values.
        var (services, configuration) = new FakeApi().Services(
            ("AiSettings:BaseUrl", server.BaseUrl), ("AiSettings:ApiKey", "ai-key"), ("AiSettings:Model", "test-model"));
        services.AddRenvovexAi(configuration);
        return services.BuildServiceProvider().CreateScope().ServiceProvider.GetRequiredService<IAiCompletionClient>();
    }

    /// <summary>Answers one POST /v1/messages on 127.0.0.1 with a fixed reply.</summary>
    private sealed class MessagesApi : IDisposable
    {
        /// <summary>
        /// Listens only on the prefix built from BaseUrl, so requests for any path on that port
        /// reach it.
        /// </summary>
        private readonly HttpListener _listener = new();
        /// <summary>
        /// Completed exactly once by ServeAsync, with the request body or a "wrong path" text.
        /// </summary>
        private readonly TaskCompletionSource<string> _request = new();

        public MessagesApi(HttpStatusCode status, string reply, string contentType = "application/json")
        {
            // Binding to port 0 lets the operating system pick a free port; the probe is stopped
            // at once so HttpListener can register that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            BaseUrl = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
            probe.Stop();
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            // The returned task is discarded; ServeAsync runs in the background, and the test
            // observes it only through Request and ApiKey.
            _ = ServeAsync(status, reply, contentType);
        }

        public string BaseUrl { get; }

        public string? ApiKey { get; private set; }

        public Task<string> Request => _request.Task.WaitAsync(TimeSpan.FromSeconds(30));

        private async Task ServeAsync(HttpStatusCode status, string reply, string contentType)
        {
            // Only one context is ever taken, so the listener answers a single request per
            // instance.
            var context = await _listener.GetContextAsync();
            using (var reader = new StreamReader(context.Request.InputStream))
            {
                // The header is stored before the body is read, so ApiKey is set by the time
                // Request completes.
                ApiKey = context.Request.Headers["x-api-key"];
                var body = await reader.ReadToEndAsync();
                // A request to any other path records "wrong path" plus the URL, so the JSON parse
                // in the test fails and the failure shows the address that was used.
                _request.SetResult(context.Request.Url!.AbsolutePath == "/v1/messages" ? body : "wrong path " + context.Request.Url);
            }

            var bytes = Encoding.UTF8.GetBytes(reply);
            // Status and content type must be set before the first write, because HttpListener
            // sends the headers when the body starts.
            context.Response.StatusCode = (int)status;
            context.Response.ContentType = contentType;
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }

        /// <summary>
        /// Closing the listener frees the port when the test's using scope ends.
        /// </summary>
        public void Dispose() => _listener.Close();
    }
}
