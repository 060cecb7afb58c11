// Stand-in for the Calsario.Paystack client library: the options AddPaystack configures.
namespace Calsario.Paystack;

public sealed class PaystackOptions
{
    /// <summary>The secret key, sent as the bearer token and used to check webhook signatures.</summary>
    public string SecretKey { get; set; } = string.Empty;

    /// <summary>The API base address; configuration points it elsewhere (e.g. a local server).</summary>
    public Uri BaseAddress { get; set; } = new("https://api.paystack.co/");
}
