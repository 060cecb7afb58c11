/*
 * Holds one discount outcome: the discount, its total and per-line split, code flags, and an error
 * with a status defaulting to 400.
 */
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Assess;

public sealed class DiscountResolution
{
    public AssessBookingDiscount? Discount { get; init; }

    public long Amount { get; init; }

    public long[] PerLine { get; init; } = Array.Empty<long>();

    public bool ByCode { get; init; }

    public bool CodeAccepted { get; init; }

    public string? Error { get; init; }

    public int Status { get; init; } = 400;

    public string? Message { get; init; }

    /// <summary>
    /// Null without a discount; otherwise the name, with the code in parentheses when there is one.
    /// </summary>
    public string? Label => Discount is null ? null
        : Discount.Code is null ? Discount.Name
        : $"{Discount.Name} ({Discount.Code})";
}
