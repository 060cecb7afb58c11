// Stand-in for the Calsario.Paystack client library: the error a rejected call throws.
using System.Net;

namespace Calsario.Paystack;

/// <summary>
/// Thrown when Paystack answers with a non-success HTTP status or a <c>status:false</c> envelope;
/// the message is Paystack's own.
/// </summary>
public sealed class PaystackException(string message, HttpStatusCode statusCode) : Exception(message)
{
    public HttpStatusCode StatusCode { get; } = statusCode;
}
