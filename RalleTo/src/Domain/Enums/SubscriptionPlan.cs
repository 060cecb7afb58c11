/*
 * Three subscription tiers, from Basic at 0 to Enterprise at 2.
 */
namespace RalleTo.Domain.Enums;

public enum SubscriptionPlan
{
    Basic = 0,
    Pro = 1,
    Enterprise = 2
}
