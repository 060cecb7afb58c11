/*
 * Shapes the invoice data sent to the organisation side: a full invoice with its lines, taxes and
 * manual payments, a lighter row for lists, and a list wrapper with monthly summary figures. Money
 * is held as long counts of minor currency units next to a Currency code. List properties default
 * to empty arrays, so they are not null unless set that way.
 */
namespace RalleTo.Application.Assess;

public class InvoiceLineDto
{
    public string Description { get; init; } = string.Empty;
    /// <summary>
    /// Quantity is in hundredths of a unit, so the default 100 is one unit and 2.5 units is 250,
    /// which keeps quantities whole numbers.
    /// </summary>
    public int QuantityHundredths { get; init; } = 100;
    public long UnitPriceMinor { get; init; }
    /// <summary>
    /// Money here and below is in whole minor units, e.g. 1999 for 19.99 in a two-decimal currency,
    /// which avoids floating-point rounding.
    /// </summary>
    public long LineTotalMinor { get; init; }
}

public class InvoiceTaxDto
{
    /// <summary>
    /// Nullable, so a tax line need not point at a saved tax rate; its Name and rate are carried on
    /// the line itself.
    /// </summary>
    public Guid? TaxRateId { get; init; }
    public string Name { get; init; } = string.Empty;
    /// <summary>
    /// Basis points are hundredths of a percent, so 1500 means 15%.
    /// </summary>
    public int RateBasisPoints { get; init; }
    public long AmountMinor { get; init; }
}

public class InvoiceManualPaymentDto
{
    public Guid Id { get; init; }
    public string Method { get; init; } = string.Empty;
    public long AmountMinor { get; init; }
    public string? Reference { get; init; }
    public DateTimeOffset ReceivedAt { get; init; }
    public string RecordedByName { get; init; } = string.Empty;
}

public class InvoiceDto
{
    public Guid Id { get; init; }
    public int Number { get; init; }
    public string Reference { get; init; } = string.Empty;
    public string Status { get; init; } = string.Empty;
    /// <summary>
    /// Overdue is a separate flag beside Status, not one of its values.
    /// </summary>
    public bool Overdue { get; init; }
    public string Name { get; init; } = string.Empty;
    public string Email { get; init; } = string.Empty;
    public string? Phone { get; init; }
    public string? Address { get; init; }
    public DateOnly IssueDate { get; init; }
    public DateOnly DueDate { get; init; }
    public IReadOnlyList<InvoiceLineDto> Lines { get; init; } = Array.Empty<InvoiceLineDto>();
    public long SubtotalMinor { get; init; }
    public long DiscountMinor { get; init; }
    public long TaxMinor { get; init; }
    public long TotalMinor { get; init; }
    public long PaidMinor { get; init; }
    /// <summary>
    /// The balance is sent ready-made beside TotalMinor and PaidMinor.
    /// </summary>
    public long BalanceMinor { get; init; }
    public string Currency { get; init; } = string.Empty;
    public string? Note { get; init; }
    public string? Terms { get; init; }
    public bool RemindersEnabled { get; init; }
    public bool AllowPartialPayments { get; init; }
    public bool SmsRemindersEnabled { get; init; }
    public IReadOnlyList<InvoiceTaxDto> Taxes { get; init; } = Array.Empty<InvoiceTaxDto>();
    public Guid? BookingId { get; init; }
    public DateTimeOffset? SentAt { get; init; }
    public int ReminderCount { get; init; }
    public DateTimeOffset? PaidAt { get; init; }
    public DateTimeOffset? VoidedAt { get; init; }
    public string? VoidReason { get; init; }
    public string? CreatedByName { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
    /// <summary>
    /// Each manual payment names the member who recorded it.
    /// </summary>
    public IReadOnlyList<InvoiceManualPaymentDto> ManualPayments { get; init; } = Array.Empty<InvoiceManualPaymentDto>();
    public string? Link { get; init; }
    public bool CanEdit { get; init; }
}

/// <summary>
/// Keeps only the fields a table row needs; lines, taxes and payments stay on InvoiceDto.
/// </summary>
public class InvoiceRowDto
{
    public Guid Id { get; init; }
    public int Number { get; init; }
    public string Reference { get; init; } = string.Empty;
    public string Status { get; init; } = string.Empty;
    public bool Overdue { get; init; }
    public string Name { get; init; } = string.Empty;
    public string Email { get; init; } = string.Empty;
    public DateOnly IssueDate { get; init; }
    public DateOnly DueDate { get; init; }
    public long TotalMinor { get; init; }
    public long PaidMinor { get; init; }
    public long BalanceMinor { get; init; }
    public string Currency { get; init; } = string.Empty;
}

public class InvoiceSummaryDto
{
    public long OutstandingMinor { get; init; }
    public long OverdueMinor { get; init; }
    public int OverdueCount { get; init; }
    public long PaidThisMonthMinor { get; init; }
    public int DraftCount { get; init; }
    public int CreatedThisMonth { get; init; }
    public string Currency { get; init; } = string.Empty;
}

public class InvoiceListDto
{
    public IReadOnlyList<InvoiceRowDto> Items { get; init; } = Array.Empty<InvoiceRowDto>();
    public bool Enabled { get; init; }
    /// <summary>
    /// Nullable, so a list can come with no monthly figure; CreatedThisMonth in Summary is the
    /// count beside it.
    /// </summary>
    public int? MaxPerMonth { get; init; }
    /// <summary>
    /// Summary starts as an empty object rather than null, so reading its fields needs no null
    /// check.
    /// </summary>
    public InvoiceSummaryDto Summary { get; init; } = new();
    public string Currency { get; init; } = string.Empty;
    public bool CanTakePayments { get; init; }
}
