/*
 * Carries invoice data for the public payment page and its payment calls. PublicInvoiceDto joins
 * the issuing organisation's branding and contact details to a copy of the invoice. That copy
 * leaves out internal fields such as Id, Number, manual payments and reminder settings, and adds
 * the figures a payer needs. PayInvoiceRequest names an amount to pay, and InvoiceQuoteDto returns
 * the fee and total for that amount.
 */
namespace RalleTo.Application.Assess;

public class PublicInvoiceDto
{
    public string OrganisationName { get; init; } = string.Empty;
    public string? LogoUrl { get; init; }
    public string? BrandColor { get; init; }
    public string OrganisationSlug { get; init; } = string.Empty;
    public string? ContactEmail { get; init; }
    public string? ContactPhone { get; init; }

    public string Reference { get; init; } = string.Empty;
    public string Status { get; init; } = string.Empty;
    public bool Overdue { get; init; }
    public string Name { get; init; } = string.Empty;
    public string Email { get; init; } = string.Empty;
    public string? Address { get; init; }
    public DateOnly IssueDate { get; init; }
    public DateOnly DueDate { get; init; }
    public IReadOnlyList<InvoiceLineDto> Lines { get; init; } = Array.Empty<InvoiceLineDto>();
    public long SubtotalMinor { get; init; }
    public long DiscountMinor { get; init; }
    public long TaxMinor { get; init; }
    public long TotalMinor { get; init; }
    public long PaidMinor { get; init; }
    public long BalanceMinor { get; init; }
    public string Currency { get; init; } = string.Empty;
    public string? Note { get; init; }
    public string? Terms { get; init; }
    public IReadOnlyList<InvoiceTaxDto> Taxes { get; init; } = Array.Empty<InvoiceTaxDto>();
    public bool CanPay { get; init; }
    public long FeeMinor { get; init; }
    /// <summary>
    /// PayTotalMinor sits beside FeeMinor and the balance, so the page has the fee-inclusive figure
    /// without working it out.
    /// </summary>
    public long PayTotalMinor { get; init; }
    public bool AllowPartial { get; init; }
    /// <summary>
    /// MinPartialMinor and MaxPartialMinor bound the amount of a partial payment, which applies
    /// only when AllowPartial is set.
    /// </summary>
    public long MinPartialMinor { get; init; }
    public long MaxPartialMinor { get; init; }
}

public class PayInvoiceRequest
{
    /// <summary>
    /// Nullable, so a request can leave the amount out.
    /// </summary>
    public long? AmountMinor { get; init; }
}

public class InvoiceQuoteDto
{
    public long AmountMinor { get; init; }
    public long FeeMinor { get; init; }
    public long TotalMinor { get; init; }
    public long RemainingMinor { get; init; }
}
