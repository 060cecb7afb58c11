namespace RalleTo.Application.Assess;

/// <summary>
/// A purchasable bundle of Assess AI generation credits, as an admin edits it.
/// </summary>
public record AssessAiPackDto(
    Guid Id,
    string Name,
    int Credits,
    decimal PriceMajor,
    decimal PricePerCreditMajor,
    bool IsActive,
    int SortOrder,
    bool IsHighlighted,
    DateTimeOffset CreatedAt,
    DateTimeOffset? UpdatedAt);

/// <summary>
/// Input for both creating and updating a pack; AssessAiPackService.Validate checks it before
/// anything is written. IsActive defaults to true, so a new pack is active unless the request turns
/// it off.
/// </summary>
public record UpsertAssessAiPackDto
{
    public string Name { get; init; } = string.Empty;
    public int Credits { get; init; }
    public decimal PriceMajor { get; init; }
    public bool IsActive { get; init; } = true;
    public int SortOrder { get; init; }
    public bool IsHighlighted { get; init; }
}
