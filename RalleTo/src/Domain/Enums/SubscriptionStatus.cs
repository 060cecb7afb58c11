/*
 * Subscription states, from Trial (the zero default) to Ended.
 */
namespace RalleTo.Domain.Enums;

public enum SubscriptionStatus
{
    Trial = 0,
    Active = 1,
    GracePeriod = 2,
    Ended = 3
}
