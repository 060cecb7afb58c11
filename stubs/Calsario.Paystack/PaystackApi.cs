// Stand-in for the Calsario.Paystack client library: the shared HTTP plumbing. Bodies are
// snake_case JSON; a non-2xx status or a status:false envelope throws PaystackException.
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Calsario.Paystack.Models;

namespace Calsario.Paystack;

internal sealed class PaystackApi(HttpClient httpClient)
{
    internal static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        NumberHandling = JsonNumberHandling.AllowReadingFromString,
    };

    internal async Task<PaystackResponse<T>> SendAsync<T>(HttpMethod method, string path, object? body, CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage(method, path);
        if (body is not null)
        {
            request.Content = JsonContent.Create(body, body.GetType(), options: Json);
        }

        using var response = await httpClient.SendAsync(request, cancellationToken);
        var raw = await response.Content.ReadAsStringAsync(cancellationToken);

        PaystackResponse<T>? envelope;
        try
        {
            envelope = JsonSerializer.Deserialize<PaystackResponse<T>>(raw, Json);
        }
        catch (JsonException) when (!response.IsSuccessStatusCode)
        {
            envelope = null;
        }

        if (!response.IsSuccessStatusCode || envelope is null || !envelope.Status)
        {
            var message = envelope?.Message ?? $"Paystack responded with {(int)response.StatusCode}.";
            throw new PaystackException(message, response.StatusCode);
        }

        return envelope;
    }

    internal static string Query(params (string Name, object? Value)[] parameters) =>
        string.Join("&", parameters
            .Where(p => p.Value is not null)
            .Select(p => p.Name + "=" + Uri.EscapeDataString(Convert.ToString(p.Value, System.Globalization.CultureInfo.InvariantCulture)!)));
}
