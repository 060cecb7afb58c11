/*
 * Input for creating or saving an invoice: customer details, dates, a discount, per-invoice
 * switches, chosen tax rates by id, and the priced lines. The three switches default to true, so
 * they stay on when a request does not set them.
 */
namespace RalleTo.Application.Assess;

public record SaveInvoiceRequest
{
    public string Name { get; init; } = string.Empty;
    public string Email { get; init; } = string.Empty;
    public string? Phone { get; init; }
    public string? Address { get; init; }
    public DateOnly IssueDate { get; init; }
    public DateOnly DueDate { get; init; }
    public long DiscountMinor { get; init; }
    public string? Note { get; init; }
    public string? Terms { get; init; }
    public bool RemindersEnabled { get; init; } = true;
    public bool AllowPartialPayments { get; init; } = true;
    public bool SmsRemindersEnabled { get; init; } = true;
    /// <summary>
    /// Ids of TaxRateDto entries; only the ids are sent, not the rates themselves.
    /// </summary>
    public IReadOnlyList<Guid> TaxRateIds { get; init; } = Array.Empty<Guid>();
    public Guid? BookingId { get; init; }
    public IReadOnlyList<SaveInvoiceLineRequest> Lines { get; init; } = Array.Empty<SaveInvoiceLineRequest>();
}

public class SaveInvoiceLineRequest
{
    public string Description { get; init; } = string.Empty;
    /// <summary>
    /// The default of 100 hundredths is one unit when no quantity is given.
    /// </summary>
    public int QuantityHundredths { get; init; } = 100;
    public long UnitPriceMinor { get; init; }
}
