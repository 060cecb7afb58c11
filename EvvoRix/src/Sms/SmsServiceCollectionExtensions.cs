/*
 * Registers SMS sending with dependency injection. It binds the settings section, sets up a named
 * HTTP client with a base address, an api-key header and a standard resilience handler, and maps
 * ISmsService to the configured provider.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Net.Http.Headers;

namespace EvvoRix.Sms;

public static class SmsServiceCollectionExtensions
{
    public static IServiceCollection AddRenvovexSms(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        services.Configure<ArkeselSettings>(configuration.GetSection("ArkeselSettings"));

        // Settings are read when the client is created, so the base URL and key come from the
        // options bound above.
        services.AddHttpClient("Arkesel", (serviceProvider, httpClient) =>
        {
            var settings = serviceProvider.GetRequiredService<Microsoft.Extensions.Options.IOptions<ArkeselSettings>>().Value;
            httpClient.BaseAddress = new Uri(settings.BaseUrl);
            httpClient.DefaultRequestHeaders.Add("api-key", settings.ApiKey);
            httpClient.DefaultRequestHeaders.Add("Accept", "application/json");
        })
        .AddStandardResilienceHandler();

        services.AddScoped<ArkeselService>();

        // The provider is read once, at registration. A missing key selects the default, while an
        // unknown value throws NotSupportedException only when ISmsService is resolved, not at
        // startup.
        var provider = configuration["App:SmsProvider"] ?? "Arkesel";

        services.AddScoped<ISmsService>(sp =>
            provider switch
            {
                "Arkesel" => sp.GetRequiredService<ArkeselService>(),
                _ => throw new NotSupportedException($"SMS provider '{provider}' is not implemented yet.")
            });

        return services;
    }
}
