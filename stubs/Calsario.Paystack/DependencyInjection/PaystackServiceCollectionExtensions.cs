// Stand-in for the Calsario.Paystack client library: its DI registration.
using System.Net.Http.Headers;
using Calsario.Paystack.Webhooks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Calsario.Paystack.DependencyInjection;

public static class PaystackServiceCollectionExtensions
{
    /// <summary>
    /// Registers <see cref="IPaystackClient"/> on a typed HttpClient at the configured base address
    /// with the secret key as bearer token, and the webhook verifier.
    /// </summary>
    public static IServiceCollection AddPaystack(this IServiceCollection services, Action<PaystackOptions> configure)
    {
        services.Configure(configure);
        services.AddHttpClient<IPaystackClient, PaystackClient>((serviceProvider, httpClient) =>
        {
            var options = serviceProvider.GetRequiredService<IOptions<PaystackOptions>>().Value;
            var baseAddress = options.BaseAddress.ToString();
            httpClient.BaseAddress = new Uri(baseAddress.EndsWith('/') ? baseAddress : baseAddress + "/");
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", options.SecretKey);
        });
        services.AddSingleton<IPaystackWebhookVerifier, PaystackWebhookVerifier>();
        return services;
    }
}
