/*
 * Defines the immutable data shapes passed into and out of the waitlist: a join request, its
 * outcome flag, per-entry and per-country rows, and an overall summary.
 */
using FluentValidation;

namespace RalleTo.Application.Waitlist;

public record JoinWaitlistRequest
{
    /// <summary>
    /// Required text fields default to an empty string rather than null, so a value the caller
    /// leaves out arrives as an empty string.
    /// </summary>
    public string Name { get; init; } = string.Empty;
    public string Email { get; init; } = string.Empty;
    public string Country { get; init; } = string.Empty;
    public string? Organisation { get; init; }
    public string? Role { get; init; }
    public string? Phone { get; init; }
    public string? Notes { get; init; }
}

public record JoinWaitlistResult(bool AlreadyJoined);

public record WaitlistEntryDto(
    Guid Id,
    string Name,
    string Email,
    string Country,
    string CountryName,
    string? Organisation,
    string? Role,
    string? Phone,
    string? Notes,
    string? Source,
    DateTimeOffset JoinedAt,
    DateTimeOffset? ContactedAt,
    string? ContactedBy,
    string? InternalNote);

public record WaitlistCountryCountDto(string Country, string CountryName, int Count, int NotContacted);

public record WaitlistSummaryDto(
    int Total,
    int NotContacted,
    int Last7Days,
    IReadOnlyList<WaitlistCountryCountDto> ByCountry);
