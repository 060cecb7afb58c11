using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

/// <summary>
/// What a guest can book by themselves — open to anonymous callers, so nothing else in the tenancy-filtered schema can reach it.
/// </summary>
public class AssessBookingOffer : BaseEntity
{
    /// <summary>
    /// A bookable service with its own duration, buffer, price and deposit rules.
    /// </summary>
    public Guid OrganizationId { get; set; }
    public AssessOrganization Organization { get; set; } = default!;
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    /// <summary>
    /// Defaults to an hour with no buffer.
    /// </summary>
    public int DurationMinutes { get; set; } = 60;
    public int BufferMinutes { get; set; }
    /// <summary>
    /// Minor units; 0 makes the service free.
    /// </summary>
    public long PriceMinor { get; set; }

    /// <summary>Hidden from the menu and refused at checkout either way — the use case is a 1:1 offer or a return-client code, on a page whose URL the consultancy controls; the money setting stays the organization's, never this offer's.</summary>
    public bool IsActive { get; set; } = true;
    /// <summary>
    /// PayMode decides whether anything is taken up front; the deposit fields then set how much.
    /// </summary>
    public AssessBookingPayMode PayMode { get; set; }
    /// <summary>
    /// Percent by default, so DepositValue reads as a whole percentage unless DepositKind says
    /// amount. Example: 25 on a 20000 price gives 5000.
    /// </summary>
    public AssessBookingDepositKind DepositKind { get; set; } = AssessBookingDepositKind.Percent;
    public long DepositValue { get; set; }
    /// <summary>
    /// Order on the public menu.
    /// </summary>
    public int SortOrder { get; set; }
    /// <summary>
    /// Soft delete: past booking lines still point at the offer id.
    /// </summary>
    public DateTimeOffset? DeletedAt { get; set; }

    /// <summary>Gallery photos (see <see cref="AssessBookingOfferImage"/>) — the first one, when there is one, is the offer's cover. Private photos stay in here; a guest gets <c>ImageUrl</c>, not this list, so they never reach someone with the booking link.</summary>
    public ICollection<AssessBookingOfferImage> Images { get; set; } = new List<AssessBookingOfferImage>();
}
