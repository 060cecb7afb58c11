using RalleTo.Domain.Enums;

namespace RalleTo.Application.StatusPage;

/// <summary>
/// The aggregate payload composed for the public status page.
/// </summary>
public record PublicStatusDto(
    StatusComponentStatus OverallStatus,
    IReadOnlyList<PublicComponentDto> Components,
    IReadOnlyList<PublicIncidentDto> ActiveIncidents,
    DateTimeOffset GeneratedAt);
