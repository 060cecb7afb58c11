using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

/// <summary>
/// A discount an organization defines for its bookings, either typed as a code or applied
/// automatically.
/// </summary>
public class AssessBookingDiscount : BaseEntity
{
    public Guid OrganizationId { get; set; }
    public AssessOrganization Organization { get; set; } = default!;
    public string Name { get; set; } = string.Empty;

    /// <summary>Customer-typed; null for a promotion applied automatically.</summary>
    public string? Code { get; set; }

    /// <summary>`Order` takes one off the whole cart; `Service` off the named services only.</summary>
    public AssessBookingDiscountScope Scope { get; set; }
    /// <summary>
    /// Kind decides whether Value is a percentage or a fixed amount.
    /// </summary>
    public AssessBookingDiscountKind Kind { get; set; }

    /// <summary>A whole percentage (10 = 10%) or a minor-unit amount, per `Kind` — so no fraction, and no float, ever reaches the amount that actually renders.</summary>
    public long Value { get; set; }

    /// <summary>Percent only — the ceiling a 50% coupon on a large order otherwise blows through.</summary>
    public long? MaxDiscountMinor { get; set; }

    /// <summary>Subtotal floor, minor units. 0 = none.</summary>
    public long MinSubtotalMinor { get; set; }

    /// <summary>Window — checked against <c>DateTimeOffset.UtcNow</c>, never a displayed (possibly guessed) timezone.</summary>
    public DateTimeOffset? StartsAt { get; set; }
    /// <summary>
    /// A null bound leaves that side of the window open.
    /// </summary>
    public DateTimeOffset? EndsAt { get; set; }

    /// <summary>Total redemptions across everyone — null = unlimited.</summary>
    public int? MaxRedemptions { get; set; }

    /// <summary>Per client, keyed on <c>BookingPopupState.GetClientKey</c> — null = unlimited.</summary>
    public int? MaxPerClient { get; set; }

    /// <summary>
    /// True limits the discount to clients with no earlier booking.
    /// </summary>
    public bool NewClientsOnly { get; set; }
    /// <summary>
    /// An inactive discount stays stored but is refused.
    /// </summary>
    public bool IsActive { get; set; } = true;

    /// <summary>Soft delete — a past booking's <c>DiscountLabel</c> still names it.</summary>
    public DateTimeOffset? DeletedAt { get; set; }

    /// <summary>Empty = the whole menu (offers added later are covered automatically).</summary>
    public ICollection<AssessBookingDiscountOffer> Offers { get; set; } = new List<AssessBookingDiscountOffer>();
}
