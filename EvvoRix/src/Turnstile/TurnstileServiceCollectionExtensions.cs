/*
 * Binds the "TurnstileSettings" section, registers a named "Turnstile" HTTP client with standard
 * resilience handling whose base address comes from those settings, and adds the verification
 * service per scope.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace EvvoRix.Turnstile;

public static class TurnstileServiceCollectionExtensions
{
    public static IServiceCollection AddRenvovexTurnstile(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        services.Configure<TurnstileSettings>(configuration.GetSection("TurnstileSettings"));

        services.AddHttpClient("Turnstile", (serviceProvider, httpClient) =>
        {
            // Options are read when each client is created, so a null or relative BaseUrl makes
            // the Uri constructor throw then, not at registration.
            var settings = serviceProvider.GetRequiredService<Microsoft.Extensions.Options.IOptions<TurnstileSettings>>().Value;
            // The trailing slash keeps the relative "siteverify" path under v0/ instead of
            // replacing that segment.
            httpClient.BaseAddress = new Uri(settings.BaseUrl);
        }).AddStandardResilienceHandler();

        services.AddScoped<ITurnstileVerificationService, TurnstileVerificationService>();

        return services;
    }
}
