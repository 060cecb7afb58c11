namespace RalleTo.Domain.Entities;

/// <summary>
/// One committed spend of a code or promotion — counted from here, not from any counter on the discount row, so a cancelled or rejected booking frees the use back up instead of leaking it.
/// </summary>
public class AssessBookingDiscountRedemption : BaseEntity
{
    /// <summary>
    /// One row per booking that used the discount.
    /// </summary>
    public Guid OrganizationId { get; set; }
    public Guid DiscountId { get; set; }
    public Guid BookingId { get; set; }

    /// <summary>Same key the popup persists — counts one person on two devices as one, which is the point of a per-client cap.</summary>
    public string? ClientKey { get; set; }

    /// <summary>Captured regardless of the org's access-code setting — a flat cap counted on key alone is one URL-parameter away from bypass.</summary>
    public string? Phone { get; set; }

    /// <summary>What this use actually knocked off — recorded per row rather than recomputed, so a later change to the authored amount never silently alters a past booking's number.</summary>
    public long AmountMinor { get; set; }

    /// <summary>Set on cancel or reject — the row stays, so the promotion's totals still show the use happened.</summary>
    public DateTimeOffset? ReversedAt { get; set; }
}
