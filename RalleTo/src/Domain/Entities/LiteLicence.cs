/*
 * Holds a sold or issued licence: its reference, an optional key, buyer and school details, an
 * amount whose currency is GHS unless set, a status and a source. PaidAt, ExpiresAt and
 * KeyEmailedAt stay null until they are stored. This class gives no meaning to a null ExpiresAt.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

public class LiteLicence : BaseEntity
{
    public required string Reference { get; set; }

    public string? LicenceKey { get; set; }

    public required string Email { get; set; }

    public required string BuyerName { get; set; }

    public required string SchoolName { get; set; }

    public string? Phone { get; set; }

    public long AmountMinor { get; set; }

    public string Currency { get; set; } = "GHS";

    public LiteLicenceStatus Status { get; set; }

    public LiteLicenceSource Source { get; set; }

    public string? IssuedBy { get; set; }

    public string? Note { get; set; }

    public DateTimeOffset? PaidAt { get; set; }

    public DateTimeOffset? ExpiresAt { get; set; }

    public DateTimeOffset? KeyEmailedAt { get; set; }
}
