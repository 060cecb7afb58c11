/*
 * Describes SMS prepaid credits and booking discounts. For SMS, entries record each credit change
 * with the running balance, the status view gathers balance, purchase tiers, recent entries and
 * any open top-up, and a buy request picks a tier by multiplier. For discounts, BookingDiscountDto
 * is the stored view with usage counters and the derived State and Summary,
 * SaveBookingDiscountRequest is the editable subset, redemptions list each use, and
 * PublicAutoDiscountDto is the text-only form shown on the public page.
 */
namespace RalleTo.Application.Assess;

// SMS prepaid credits. 1 credit = 1 segment.

public class SmsCreditEntryDto
{
    /// <summary>
    /// A signed change. BalanceAfter is the balance once the change is applied, so a balance of 10
    /// with Delta -3 gives BalanceAfter 7.
    /// </summary>
    public int Delta { get; init; }
    public string Reason { get; init; } = string.Empty;
    public DateTimeOffset At { get; init; }
    public int BalanceAfter { get; init; }
}

public class SmsTierDto
{
    // Multiplier of the base pack.
    public int Multiplier { get; init; }
    public int Credits { get; init; }
    /// <summary>
    /// A decimal major-unit amount, unlike the long minor amounts used elsewhere.
    /// </summary>
    public decimal AmountMajor { get; init; }
}

public class AssessSmsStatusDto
{
    public int Balance { get; init; }
    public string Currency { get; init; } = "GHS";
    public IReadOnlyList<SmsTierDto> Tiers { get; init; } = Array.Empty<SmsTierDto>();
    public IReadOnlyList<SmsCreditEntryDto> Recent { get; init; } = Array.Empty<SmsCreditEntryDto>();
    public bool CanSms { get; init; }
    // An unpaid top-up, if one is open.
    public AssessInvoiceDto? OpenInvoice { get; init; }
}

public class BuySmsRequest
{
    /// <summary>
    /// Defaults to 1, the base pack.
    /// </summary>
    public int Multiplier { get; init; } = 1;
}

// Booking discount codes.
public class BookingDiscountDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    /// <summary>
    /// Nullable, so a discount can exist with no code.
    /// </summary>
    public string? Code { get; init; }
    public string Scope { get; init; } = "AllServices";
    public IReadOnlyList<Guid> OfferIds { get; init; } = Array.Empty<Guid>();
    public string Kind { get; init; } = "Percent";
    public long Value { get; init; }
    public long? MaxDiscountMinor { get; init; }
    /// <summary>
    /// Defaults to 0. MaxDiscountMinor, the dates and both redemption caps are nullable, so each
    /// can be absent.
    /// </summary>
    public long MinSubtotalMinor { get; init; }
    public DateTimeOffset? StartsAt { get; init; }
    public DateTimeOffset? EndsAt { get; init; }
    public int? MaxRedemptions { get; init; }
    public int? MaxPerClient { get; init; }
    public bool NewClientsOnly { get; init; }
    public bool IsActive { get; init; }
    /// <summary>
    /// Usage counters. SaveBookingDiscountRequest has no such properties, so a save cannot set
    /// them.
    /// </summary>
    public int Redeemed { get; init; }
    public long TotalDiscountedMinor { get; init; }
    // Active | Scheduled | Expired | Exhausted | Paused (derived).
    public string State { get; init; } = "Active";
    // "20% off", "GHS 50.00 off".
    public string Summary { get; init; } = string.Empty;
    public DateTimeOffset CreatedAt { get; init; }
}

/// <summary>
/// Declared as a record, so two requests compare by property values. OfferIds, being a List, is
/// compared by reference.
/// </summary>
public record SaveBookingDiscountRequest
{
    public string Name { get; init; } = string.Empty;
    public string? Code { get; init; }
    public string Scope { get; init; } = "AllServices";
    public List<Guid> OfferIds { get; init; } = new();
    public string Kind { get; init; } = "Percent";
    public long Value { get; init; }
    public long? MaxDiscountMinor { get; init; }
    public long MinSubtotalMinor { get; init; }
    public DateTimeOffset? StartsAt { get; init; }
    public DateTimeOffset? EndsAt { get; init; }
    public int? MaxRedemptions { get; init; }
    public int? MaxPerClient { get; init; }
    public bool NewClientsOnly { get; init; }
    /// <summary>
    /// Defaults to true, so a new discount is active unless turned off.
    /// </summary>
    public bool IsActive { get; init; } = true;
}

public class BookingDiscountRedemptionDto
{
    public Guid BookingId { get; init; }
    public string BookingCode { get; init; } = string.Empty;
    public string ClientName { get; init; } = string.Empty;
    public long AmountMinor { get; init; }
    /// <summary>
    /// A reversed use keeps its AmountMinor, and this flag marks it.
    /// </summary>
    public bool Reversed { get; init; }
    public DateTimeOffset At { get; init; }
}

// A window discount on the public page. Banner only, text only. Codes stay codes.
public class PublicAutoDiscountDto
{
    public string Name { get; init; } = string.Empty; // "Summer offer"
    public string Text { get; init; } = string.Empty; // "20% off" or "GHS 50.00 off"
    /// <summary>
    /// EndsAt is nullable for discounts without an end. OfferIds lists the offers the banner
    /// applies to.
    /// </summary>
    public DateTimeOffset? EndsAt { get; init; }
    public IReadOnlyList<Guid> OfferIds { get; init; } = Array.Empty<Guid>();
}
