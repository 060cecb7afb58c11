// Stand-in for the Calsario.Paystack client library: Paystack's response envelope.
using System.Text.Json.Serialization;

namespace Calsario.Paystack.Models;

public sealed class PaystackResponse<T>
{
    [JsonPropertyName("status")]
    public bool Status { get; init; }

    [JsonPropertyName("message")]
    public string? Message { get; init; }

    [JsonPropertyName("data")]
    public T? Data { get; init; }
}
