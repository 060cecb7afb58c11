using Anthropic;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace EvvoRix.AI;

public static class AiServiceCollectionExtensions
{
    /// <summary>
    /// Binds AiSettings from the "AiSettings" section and registers one shared client with a scoped
    /// completion service on top.
    /// </summary>
    public static IServiceCollection AddRenvovexAi(this IServiceCollection services, IConfiguration configuration)
    {
        services.Configure<AiSettings>(configuration.GetSection("AiSettings"));
        // The client keeps its own HttpClient and is long-lived, so it is safe to build once
        // and reuse rather than recreating it per request.
        services.AddSingleton(serviceProvider =>
        {
            var settings = serviceProvider.GetRequiredService<Microsoft.Extensions.Options.IOptions<AiSettings>>().Value;
            // BaseUrl is set only when configured, so an empty value keeps the SDK's default
            // endpoint.
            return string.IsNullOrWhiteSpace(settings.BaseUrl)
                ? new AnthropicClient { ApiKey = settings.ApiKey }
                : new AnthropicClient { ApiKey = settings.ApiKey, BaseUrl = settings.BaseUrl };
        });
        // The scoped service takes the singleton client, so every scope reuses one connection
        // pool.
        services.AddScoped<IAiCompletionClient, AnthropicCompletionService>();
        return services;
    }
}
