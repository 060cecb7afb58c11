/*
 * Binds the "PushNotificationSettings" configuration section to PushNotificationSettings options
 * and registers FcmPushSender as one shared IPushSender instance.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace EvvoRix.Push;

public static class PushNotificationServiceCollectionExtensions
{
    public static IServiceCollection AddRenvovexPushNotifications(this IServiceCollection services, IConfiguration configuration)
    {
        services.Configure<PushNotificationSettings>(configuration.GetSection("PushNotificationSettings"));
        services.AddSingleton<IPushSender, FcmPushSender>();
        return services;
    }
}
