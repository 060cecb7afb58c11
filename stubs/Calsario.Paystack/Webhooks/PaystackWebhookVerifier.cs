// Stand-in for the Calsario.Paystack client library: the webhook signature check. Paystack
// signs each event with HMAC-SHA512 of the raw body, keyed with the secret key, hex-encoded in
// the x-paystack-signature header.
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Options;

namespace Calsario.Paystack.Webhooks;

public interface IPaystackWebhookVerifier
{
    bool IsValid(string rawBody, string signature);
}

public sealed class PaystackWebhookVerifier(IOptions<PaystackOptions> options) : IPaystackWebhookVerifier
{
    public bool IsValid(string rawBody, string signature)
    {
        var secret = options.Value.SecretKey;
        if (string.IsNullOrEmpty(secret) || string.IsNullOrWhiteSpace(signature))
        {
            return false;
        }

        byte[] provided;
        try
        {
            provided = Convert.FromHexString(signature.Trim());
        }
        catch (FormatException)
        {
            return false;
        }

        var expected = HMACSHA512.HashData(Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes(rawBody));
        return CryptographicOperations.FixedTimeEquals(provided, expected);
    }
}
