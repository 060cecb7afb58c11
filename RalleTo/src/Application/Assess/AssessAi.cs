/*
 * Data shapes for AI credit billing: each offered pack with its credit count and prices, and a
 * billing view that bundles status, currency, the pack list and an optional open invoice.
 */
namespace RalleTo.Application.Assess;

public class AssessAiPackOfferDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public int Credits { get; init; }
    public decimal PriceMajor { get; init; }
    public decimal PricePerCreditMajor { get; init; }
    public bool IsHighlighted { get; init; }
}

public class AssessAiBillingDto
{
    public AssessAiStatusDto Status { get; init; } = new();
    public string Currency { get; init; } = "GHS";
    public IReadOnlyList<AssessAiPackOfferDto> Packs { get; init; } = Array.Empty<AssessAiPackOfferDto>();
    public AssessInvoiceDto? OpenInvoice { get; init; }
}
