namespace RalleTo.Domain.Constants;

/// <summary>Keys for the status page monitoring tiles the app computes and publishes itself.</summary>
public static class StatusPageComputedKeys
{
    /// <summary>
    /// These keys identify status tiles, so renaming one creates a separate tile rather than
    /// updating the old one.
    /// </summary>
    public const string DbHealth = "db-health";
    public const string RedisPing = "redis-ping";
    public const string PaystackPing = "paystack-ping";
    public const string HubtelPing = "hubtel-ping";
    public const string ResendPing = "resend-ping";
    public const string ArkeselPing = "arkesel-ping";
    public const string DeskPing = "desk-ping";
    public const string PortalPing = "portal-ping";
    /// <summary>
    /// A prefix, not a full key; the worker name is appended after the colon.
    /// </summary>
    public const string WorkerPrefix = "worker:";
}
