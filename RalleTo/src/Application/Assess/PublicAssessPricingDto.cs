/*
 * Carries one currency code alongside lists of plans and seat packs.
 */
namespace RalleTo.Application.Assess;

public record PublicAssessPricingDto(
    string Currency,
    IReadOnlyList<PublicAssessPlanDto> Plans,
    IReadOnlyList<PublicAssessSeatPackDto> SeatPacks
);
