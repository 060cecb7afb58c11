/*
 * Declares two immutable positional records that carry plan and seat-pack catalogue data, each
 * with its own list of prices.
 */
namespace RalleTo.Application.Assess;

/// <summary>
/// Record equality compares the two string arrays and Prices by reference, so copies with equal
/// contents are unequal.
/// </summary>
public record PublicAssessPlanDto(
    string Code,
    string Name,
    string? Description,
    string Kind,
    decimal? AmountMajor,
    decimal? AnnualAmountMajor,
    int? AnnualSavingPercent,
    int IncludedSeatsPerMonth,
    decimal? OveragePerSeatMajor,
    int? MaxCandidatesPerSitting,
    int? MaxStaffUsers,
    int? MaxPapers,
    int? MaxSittings,
    bool LogoEnabled,
    bool CustomColourEnabled,
    bool PrintedSlipsEnabled,
    bool ExcelExportEnabled,
    bool PaperScoreGridEnabled,
    string[] AvailableFeatures,
    string[] NotAvailableFeatures,
    bool IsHighlighted,
    string? BadgeText,
    IReadOnlyList<AssessPlanPrice> Prices);

/// <summary>
/// PricePerSeatMajor is passed in, not computed from PriceMajor and Seats.
/// </summary>
public record PublicAssessSeatPackDto(
    Guid Id,
    string Name,
    int Seats,
    decimal PriceMajor,
    decimal PricePerSeatMajor,
    int ValidityMonths,
    bool IsHighlighted,
    IReadOnlyList<AssessSeatPackPrice> Prices);
