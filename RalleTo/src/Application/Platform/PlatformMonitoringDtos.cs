/*
 * Immutable records for platform monitoring: school counts per plan, labelled breakdown counts,
 * and a current active-user count with timestamped samples.
 */
using System.Collections.Generic;

namespace RalleTo.Application.Platform;

public record PlanDistributionPointDto(
    string PlanName,
    string PlanCode,
    int SchoolCount);

public record AssessBreakdownPointDto(
    string Label,
    string Key,
    int Count);

public record ActiveUsersChartDto
{
    public int CurrentCount { get; init; }
    /// <summary>
    /// History defaults to an empty list when the initializer omits it.
    /// </summary>
    public IReadOnlyList<ActiveUsersSampleDto> History { get; init; } =
        [];
}

public record ActiveUsersSampleDto(
    System.DateTimeOffset Timestamp,
    int Count);
