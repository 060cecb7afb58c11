/*
 * Wires the WhatsApp service into dependency injection. It binds settings from the
 * WhatsAppSettings section and configures the "WhatsApp" named client with a base address, a
 * bearer token and the standard resilience handler. It then registers WhatsAppService as scoped.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System.Net.Http.Headers;

namespace EvvoRix.WhatsApp;

public static class WhatsAppServiceCollectionExtensions
{
    /// <summary>
    /// Registers the Meta WhatsApp Cloud API client and the outbound reply service.
    /// </summary>
    public static IServiceCollection AddRenvovexWhatsApp(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        services.Configure<WhatsAppSettings>(configuration.GetSection("WhatsAppSettings"));

        services.AddHttpClient("WhatsApp", (serviceProvider, httpClient) =>
        {
            var settings = serviceProvider.GetRequiredService<Microsoft.Extensions.Options.IOptions<WhatsAppSettings>>().Value;
            // Runs each time the named client is created, and a relative or malformed BaseUrl
            // makes new Uri throw at that point. Relative request paths also drop the last base
            // segment unless BaseUrl ends with a slash.
            httpClient.BaseAddress = new Uri(settings.BaseUrl);
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", settings.AccessToken);
        }).AddStandardResilienceHandler();

        services.AddScoped<IWhatsAppService, WhatsAppService>();

        return services;
    }
}
