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

/// <summary>
/// DTO selalu berbicara dalam bahasa publik — component, incident, bukan
/// monitor/check ala Kuma. Tidak pernah memuat Slug, ID, atau field internal
/// apa pun (MonitorType, IntervalSeconds, JsonPath, Keyword, dst.).
/// </summary>
public record PublicComponentDto(
    string Name,
    string Description,
    StatusComponentStatus Status,
    IReadOnlyList<PublicDailyUptimeDto>? History = null,
    double? UptimePercent = null);

/// <summary>
/// One day in a component's uptime history; Status and UptimePercent are nullable, so a day may
/// carry no state or percentage.
/// </summary>
public record PublicDailyUptimeDto(DateOnly Date, StatusComponentStatus? Status, double? UptimePercent);

/// <summary>
/// Affected components are listed by name only, never by ID or slug.
/// </summary>
public record PublicIncidentDto(
    string Title,
    StatusIncidentImpact Impact,
    StatusIncidentStatus Status,
    DateTimeOffset StartedAt,
    DateTimeOffset? ResolvedAt,
    IReadOnlyList<string> AffectedComponentNames,
    IReadOnlyList<PublicIncidentUpdateDto> Updates);

public record PublicIncidentUpdateDto(string Body, StatusIncidentStatus Status, DateTimeOffset PostedAt);

/// <summary>
/// Holds only whether the visitor is subscribed.
/// </summary>
public record StatusSubscriptionDto(bool Subscribed);
