using Microsoft.Extensions.Configuration;

namespace RalleTo.Application.Common;

/// <summary>
/// Single source of truth for "is a school's subscription expired?".
/// App settings ("GracePeriodDays") win over config ("App:GracePeriodDays", then "GracePeriodDays");
/// a missing or non-positive value falls back to 7 days.
/// </summary>
public static class SubscriptionGate
{
    public static async Task<int> ResolveGraceDaysAsync(
        IAppInformationService appInfo,
        IConfiguration config,
        CancellationToken cancellationToken = default)
    {
        // A stored setting wins whatever its value, even zero; the clamp below then turns 0 or -3
        // into 7.
        var graceDays = await appInfo.GetIntAsync("GracePeriodDays", cancellationToken)
            ?? config.GetValue("App:GracePeriodDays", config.GetValue("GracePeriodDays", 7));

        return graceDays <= 0 ? 7 : graceDays;
    }

    /// <summary>
    /// A null end date never expires. Otherwise the subscription expires only once it has ended
    /// more than graceDays ago: ended 8 days ago with 7 grace days → expired, 6 days ago → not.
    /// </summary>
    public static bool IsExpired(DateTimeOffset? subscriptionEndsAt, int graceDays) =>
        subscriptionEndsAt is { } endsAt
        && endsAt < DateTimeOffset.UtcNow - TimeSpan.FromDays(graceDays);

    /// <summary>
    /// The null check short-circuits, so no grace lookup runs when there is no end date.
    /// </summary>
    public static async Task<bool> IsExpiredAsync(
        DateTimeOffset? subscriptionEndsAt,
        IAppInformationService appInfo,
        IConfiguration config,
        CancellationToken cancellationToken = default) =>
        subscriptionEndsAt is not null
        && IsExpired(subscriptionEndsAt, await ResolveGraceDaysAsync(appInfo, config, cancellationToken));
}
