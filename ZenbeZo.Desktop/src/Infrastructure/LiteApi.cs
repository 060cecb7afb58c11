using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

namespace ZenbeZo.Desktop.Infrastructure;

/// A file to ride along with a request.
public sealed record FilePart(string Field, string Path, byte[]? Bytes = null)
{
    /// <summary>
    /// Only the extension decides the type, case aside; "photo.JPG" maps to image/jpeg, and an
    /// unknown or missing extension falls back to octet-stream.
    /// </summary>
    public string ContentType => System.IO.Path.GetExtension(Path).ToLowerInvariant() switch
    {
        ".png" => "image/png",
        ".jpg" or ".jpeg" => "image/jpeg",
        ".webp" => "image/webp",
        ".xlsx" => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
        _ => "application/octet-stream",
    };
}

/// One answer from the server, already read.
public sealed record ApiResult(bool Ok, int Status, JsonElement Data, string? Code, string[] Errors)
{
    /// The sentences shown to the user when the server said no.
    public string Problems => Errors.Length > 0 ? string.Join(" ", Errors)
        : Status == 404
            ? "ZenbeZo's engine does not have this feature. Close ZenbeZo and open it again. If this keeps happening, install the latest version."
            : $"Something went wrong ({Status}). Please try again.";

    /// Reads the answer as a C# type.
    public T? As<T>() => Ok && Data.ValueKind is not (JsonValueKind.Undefined or JsonValueKind.Null)
        ? Data.Deserialize<T>(LiteApi.Json)
        : default;
}

/// The one window onto ZenbeZo's HTTP API. Every page of the app talks through
/// this, so there is exactly one place that can get a request wrong.
public sealed class LiteApi
{
    /// One client lives as long as the app, so the connection stays warm between calls.
    private readonly HttpClient _http;

    public LiteApi(string baseUrl)
    {
        // The cookie container lives with the client, so cookies set by one reply go out with
        // every later call for the life of this instance.
        _http = new HttpClient(new HttpClientHandler { UseCookies = true, CookieContainer = new CookieContainer() })
        {
            BaseAddress = new Uri(baseUrl),

            // Generous, because the first reply after a sync can take a while to reason over.
            Timeout = TimeSpan.FromSeconds(60),
        };
        // These headers ride on every request, downloads included.
        _http.DefaultRequestHeaders.Add("X-Lite-Client", "desktop");
        _http.DefaultRequestHeaders.Accept.ParseAdd("application/json");
    }

    // ------------------------------------------------------- the verbs the pages use.

    public Task<ApiResult> GetAsync(string path, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Get, path, body: null, ct);

    /// <summary>
    /// An omitted body still goes out as an empty JSON object, so a POST always carries JSON
    /// content rather than none.
    /// </summary>
    public Task<ApiResult> PostAsync(string path, object? body = null, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Post, path, body ?? new { }, ct);

    public Task<ApiResult> PutAsync(string path, object body, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Put, path, body, ct);

    public Task<ApiResult> PatchAsync(string path, object body, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Patch, path, body, ct);

    /// Raw bytes, as the server sent them.
    public async Task<(byte[]? Bytes, string? Error)> DownloadAsync(string path, CancellationToken ct = default)
    {
        try
        {
            // A cancelled call and the 60 second timeout both surface as TaskCanceledException and
            // get the same message.
            using var response = await _http.GetAsync(path, ct);
            if (!response.IsSuccessStatusCode)
                return (null, $"The file could not be fetched ({(int)response.StatusCode}).");
            var bytes = await response.Content.ReadAsByteArrayAsync(ct);
            return (bytes, null);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            return (null, "ZenbeZo could not reach its engine. Close the app and open it again.");
        }
    }

    public Task<ApiResult> DeleteAsync(string path, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Delete, path, body: null, ct);

    public Task<ApiResult> DeleteAsync(string path, object body, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Delete, path, body, ct);

    // ------------------------------------------------------- one piece of the desktop's own.

    public Task<ApiResult> PostFormAsync(string path, IReadOnlyDictionary<string, string> fields,
        IReadOnlyList<FilePart>? files = null, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Post, path, Form(fields, files), ct);

    /// <summary>
    /// The form is built before the request, so any file is read even if the call later fails.
    /// </summary>
    public Task<ApiResult> PutFormAsync(string path, IReadOnlyDictionary<string, string> fields,
        IReadOnlyList<FilePart>? files = null, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Put, path, Form(fields, files), ct);

    private static MultipartFormDataContent Form(IReadOnlyDictionary<string, string> fields, IReadOnlyList<FilePart>? files)
    {
        var form = new MultipartFormDataContent();
        foreach (var (name, value) in fields)
            form.Add(new StringContent(value), name);
        foreach (var file in files ?? [])
        {
            // Bytes given in the part are sent instead of the file, so Path then only supplies the
            // upload name and content type; without Bytes the file is read here, and a missing
            // file throws out of this call before any request starts.
            var bytes = file.Bytes ?? File.ReadAllBytes(file.Path);
            var content = new ByteArrayContent(bytes);
            content.Headers.ContentType = new MediaTypeHeaderValue(file.ContentType);
            form.Add(content, file.Field, Path.GetFileName(file.Path));
        }
        return form;
    }

    // ------------------------------------------------------- the one pipe they all share.

    private async Task<ApiResult> SendAsync(HttpMethod method, string path, object? body, CancellationToken ct)
    {
        try
        {
            using var request = new HttpRequestMessage(method, path);
            // Form content is passed through as is; anything else that is not null is written as
            // JSON with the shared web options.
            if (body is HttpContent content)
                request.Content = content;        // a file, already built — System.Text.Json cannot write one.
            else if (body is not null)
                request.Content = JsonContent.Create(body, options: Json);
            using var response = await _http.SendAsync(request, ct);

            var data = default(JsonElement);
            // The body is read as text whatever the status, so error replies can be mined for
            // their envelope below; an empty body leaves data as an Undefined element.
            var text = await response.Content.ReadAsStringAsync(ct);
            if (text.Length > 0)
            {
                try
                {
                    var document = JsonDocument.Parse(text);
                    // Clone detaches the element from the document, so it stays readable after
                    // this block; the document itself is never disposed here.
                    data = document.RootElement.Clone();
                }
                catch (JsonException)
                {
                    // Not JSON: a static-files 404, or a proxy error page. There is nothing
                    // readable in it, and an empty result is safer than a crash.
                }
            }

            if (response.IsSuccessStatusCode)
                return new ApiResult(true, (int)response.StatusCode, data, null, []);

            // The server's own error envelope: { code, errors: [...] }, or ProblemDetails
            // { title } once it falls through to the framework's handler.
            string? code = null;
            var errors = new List<string>();
            if (data.ValueKind == JsonValueKind.Object)
            {
                if (data.TryGetProperty("code", out var codeEl) && codeEl.ValueKind == JsonValueKind.String)
                    code = codeEl.GetString();
                // When an errors array is present it wins over title, and its non-string entries
                // are dropped; an empty array leaves Problems to fall back on the status.
                if (data.TryGetProperty("errors", out var errorsEl) && errorsEl.ValueKind == JsonValueKind.Array)
                    errors.AddRange(errorsEl.EnumerateArray()
                        .Where(x => x.ValueKind == JsonValueKind.String)
                        .Select(x => x.GetString()!));
                else if (data.TryGetProperty("title", out var titleEl) && titleEl.ValueKind == JsonValueKind.String)
                    errors.Add(titleEl.GetString()!);
            }

            // The parsed body is kept on failure too, so callers can read fields beyond code and
            // errors.
            return new ApiResult(false, (int)response.StatusCode, data, code, errors.ToArray());
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            // Lite is not running, is restarting, or the connection dropped mid-call.
            return new ApiResult(false, 0, default, "unreachable", ["ZenbeZo could not reach its engine. Close the app and open it again."]);
        }
    }

    /// <summary>
    /// Web defaults use camelCase names and case-insensitive reading, for both request bodies and
    /// As&lt;T&gt;.
    /// </summary>
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
}
