namespace RalleTo.Domain.Entities;

/// <summary>
/// One purchase of an <see cref="AssessSeatPack"/>, owned by its own organisation, with its
/// own seat balance and expiry, billed through an invoice.
/// </summary>
public class AssessSeatPackPurchase : BaseEntity
{
    /// <summary>
    /// The organisation that owns these seats.
    /// </summary>
    public Guid OrganizationId { get; set; }

    /// <summary>Nullable so a pack can be retired from the catalogue without losing the
    /// record of what was bought; the fields below carry the sale price and name on their own then.</summary>
    public Guid? SeatPackId { get; set; }

    /// <summary>
    /// Snapshot of the pack name at purchase time.
    /// </summary>
    public string PackName { get; set; } = string.Empty;
    /// <summary>
    /// Currency the pack was sold in.
    /// </summary>
    public string Currency { get; set; } = "GHS";

    /// <summary>Seats granted by this single purchase.</summary>
    public int Seats { get; set; }

    /// <summary>Seats not yet used.</summary>
    public int SeatsRemaining { get; set; }

    /// <summary>The one-off amount paid for this pack.</summary>
    public decimal AmountMajor { get; set; }

    /// <summary>When this pack's seats stop counting.</summary>
    public DateTimeOffset ExpiresAt { get; set; }

    /// <summary>The invoice that bills this pack.</summary>
    public Guid InvoiceId { get; set; }
    /// <summary>
    /// How many days before ExpiresAt the owner is to be told; null sends no such notice.
    /// </summary>
    public int? ExpiryNoticeDays { get; set; }
}
