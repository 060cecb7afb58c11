/*
 * Defines the input of a discount check, an optional code plus offer ids, and a preview holding
 * amounts, label, message, code flags and per-line discounts.
 */
using RalleTo.Application.Assess;

namespace RalleTo.Application.Assess;

public class DiscountCheckRequest
{
    public string? Code { get; init; }
    public List<Guid> OfferIds { get; init; } = new();
}

/// <summary>Read-only summary of how discounts apply to a set of services.</summary>
public class DiscountPreviewDto
{
    public long SubtotalMinor { get; init; }
    public long DiscountMinor { get; init; }
    public long TotalMinor { get; init; }
    public long DueNowMinor { get; init; }
    public string? Label { get; init; }
    public bool ByCode { get; init; }
    public string? Message { get; init; }
    public bool CodeAccepted { get; init; }

    /// <summary>
    /// Defaults to an empty array, so readers get no entries rather than null when this is never
    /// set.
    /// </summary>
    public IReadOnlyList<long> LineDiscounts { get; init; } = Array.Empty<long>();
}
