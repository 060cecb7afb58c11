using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Calsario.Hubtel.DependencyInjection;
using Calsario.Hubtel.Invoices;
using Calsario.Paystack;
using Calsario.Paystack.DependencyInjection;

namespace EvvoRix.Payments;

/// <summary>
/// Extension methods for registering payment services with dependency injection.
/// </summary>
public static class PaymentsServiceCollectionExtensions
{
    /// <summary>
    /// Registers Hubtel and Paystack payment gateways, their clients, and application services.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="configuration">The application configuration.</param>
    /// <returns>The service collection.</returns>
    public static IServiceCollection AddRenvovexPayments(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        // Bind settings sections.
        services.Configure<PaystackSettings>(configuration.GetSection("PaystackSettings"));
        services.Configure<HubtelSettings>(configuration.GetSection("HubtelSettings"));

        // Register Paystack SDK.
        services.AddPaystack(options =>
        {
            // Missing keys fail when the Paystack options are first built, not at startup, so a
            // misconfigured app may start and then throw on first use.
            options.SecretKey = configuration["PaystackSettings:SecretKey"]
                ?? throw new InvalidOperationException("PaystackSettings:SecretKey is not configured.");

            // A blank or whitespace BaseUrl is ignored and the SDK default address stays in
            // effect; a non-blank value that is not an absolute URI makes the Uri constructor
            // throw.
            var baseUrl = configuration["PaystackSettings:BaseUrl"];
            if (!string.IsNullOrWhiteSpace(baseUrl))
            {
                options.BaseAddress = new Uri(baseUrl);
            }
        });

        // Register Hubtel SDK.
        services.AddHubtelInvoicing(options =>
        {
            // The Hubtel ApiId comes from PlatformApiKey and ApiKey from PlatformApiSecret, so the
            // configuration names differ from the option names.
            options.ApiId = configuration["HubtelSettings:PlatformApiKey"]
                ?? throw new InvalidOperationException("HubtelSettings:PlatformApiKey is not configured.");

            options.ApiKey = configuration["HubtelSettings:PlatformApiSecret"]
                ?? throw new InvalidOperationException("HubtelSettings:PlatformApiSecret is not configured.");

            options.CollectionAccountNumber = configuration["HubtelSettings:PlatformCollectionAccountNumber"]
                ?? throw new InvalidOperationException("HubtelSettings:PlatformCollectionAccountNumber is not configured.");
        });

        // The named clients get the standard retry, timeout and circuit-breaker pipeline only when
        // resolved by the names "Hubtel" and "Paystack".
        services.AddHttpClient("Hubtel").AddStandardResilienceHandler();
        services.AddHttpClient("Paystack", (sp, client) =>
        {
            var paystack = sp.GetRequiredService<IOptions<PaystackSettings>>().Value;
            client.BaseAddress = new Uri(string.IsNullOrWhiteSpace(paystack.BaseUrl) ? "https://api.paystack.co" : paystack.BaseUrl);
            client.DefaultRequestHeaders.Authorization = new("Bearer", paystack.SecretKey);
        }).AddStandardResilienceHandler();

        // Every client, the Hubtel package's own included, reaches Hubtel's hosts at HubtelSettings:BaseUrl
        // when it is set.
        var hubtelBaseUrl = configuration["HubtelSettings:BaseUrl"];
        if (!string.IsNullOrWhiteSpace(hubtelBaseUrl))
        {
            services.ConfigureHttpClientDefaults(client => client.AddHttpMessageHandler(() => new HubtelBaseUrlHandler(new Uri(hubtelBaseUrl))));
        }

        // Application services.
        services.AddScoped<IHubtelPaymentService, HubtelService>();
        services.AddScoped<IHubtelVerificationService, HubtelVerificationService>();
        services.AddScoped<IHubtelDisbursementService, HubtelDisbursementService>();

        // Paystack: register the concrete service and also expose it as IPaymentService.
        services.AddScoped<PaystackService>();
        // Resolving through PaystackService makes IPaymentService share the same scoped instance
        // within a scope, rather than creating a second PaystackService.
        services.AddScoped<IPaymentService>(sp => sp.GetRequiredService<PaystackService>());
        services.AddScoped<IPaystackTransferService, PaystackTransferService>();

        return services;
    }
}
