namespace RalleTo.Domain.Enums;

public enum LiteLicenceStatus
{
    /// <summary>Payment initiated, not yet confirmed.</summary>
    Pending,

    /// <summary>
    /// Active and Revoked follow Pending in stored order.
    /// </summary>
    Active,

    Revoked,
}
