/*
 * Defines the seat pack shape returned to readers and a narrower input shape for creating or
 * updating one, which leaves out the identifier, per-seat price and timestamps.
 */
namespace RalleTo.Application.Assess;

public record AssessSeatPackDto(
    Guid Id,
    string Name,
    int Seats,
    decimal PriceMajor,
    decimal PricePerSeatMajor,
    int ValidityMonths,
    bool IsActive,
    bool IsPublic,
    int SortOrder,
    bool IsHighlighted,
    DateTimeOffset CreatedAt,
    DateTimeOffset? UpdatedAt,
    IReadOnlyList<AssessSeatPackPrice> ExtraPrices
);

public record UpsertAssessSeatPackDto
{
    public string Name { get; init; } = string.Empty;
    public int Seats { get; init; }
    public decimal PriceMajor { get; init; }
    /// <summary>
    /// When the caller omits this, a pack lasts 12 months.
    /// </summary>
    public int ValidityMonths { get; init; } = 12;
    public bool IsActive { get; init; } = true;
    public bool IsPublic { get; init; } = true;
    public int SortOrder { get; init; }
    public bool IsHighlighted { get; init; }
    /// <summary>
    /// Omitted extra prices become an empty list rather than null.
    /// </summary>
    public IReadOnlyList<AssessSeatPackPrice> ExtraPrices { get; init; } = Array.Empty<AssessSeatPackPrice>();
}
