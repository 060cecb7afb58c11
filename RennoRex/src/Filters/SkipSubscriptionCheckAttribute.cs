namespace RennoRex.Filters;

/// <summary>
/// Marks a school-scoped controller or action as exempt from the 402
/// subscription gate (SchoolSubscriptionFilter) — the SignalR hubs' abort
/// sweep covers live hubs, and SchoolController's billing read surface must
/// stay reachable to lapsed tenants.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
public sealed class SkipSubscriptionCheckAttribute : Attribute
{
}
