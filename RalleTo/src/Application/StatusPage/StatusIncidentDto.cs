using RalleTo.Domain.Enums;

namespace RalleTo.Application.StatusPage;

/// <summary>Detailed incident view, including its posted updates.</summary>
public record StatusIncidentDto(
    Guid Id,
    string Title,
    StatusIncidentImpact Impact,
    StatusIncidentStatus Status,
    DateTimeOffset StartedAt,
    DateTimeOffset? ResolvedAt,
    Guid[] ComponentIds,
    IReadOnlyList<StatusIncidentUpdateDto> Updates);

public record StatusIncidentUpdateDto(
    Guid Id,
    string Body,
    StatusIncidentStatus Status,
    DateTimeOffset PostedAt);

/// <summary>
/// Request to open an incident. Unset strings default to empty and ComponentIds to an empty array,
/// so an omitted field never binds as null.
/// </summary>
public record OpenIncidentDto
{
    public string Title { get; init; } = string.Empty;
    public StatusIncidentImpact Impact { get; init; }
    public string InitialMessage { get; init; } = string.Empty;
    /// <summary>
    /// Unset, this takes the enum's zero value rather than failing.
    /// </summary>
    public StatusIncidentStatus InitialStatus { get; init; }
    public Guid[] ComponentIds { get; init; } = Array.Empty<Guid>();
    /// <summary>
    /// Lets an incident that began earlier be back-dated; null means it starts now.
    /// </summary>
    public DateTimeOffset? StartedAt { get; init; }
}

/// <summary>
/// Request body for posting a progress update to an existing incident.
/// </summary>
public record PostIncidentUpdateDto
{
    public string Body { get; init; } = string.Empty;
    public StatusIncidentStatus Status { get; init; }
}
