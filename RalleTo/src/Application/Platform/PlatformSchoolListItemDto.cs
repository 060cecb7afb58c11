using RalleTo.Domain.Enums;

namespace RalleTo.Application.Platform;

/// <summary>
/// Lightweight platform admin row for <c>GET /api/v1/platform/schools</c>.
/// Full commercial detail lives on <see cref="PlatformSchoolDto"/>.
/// </summary>
public record PlatformSchoolListItemDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string Slug { get; init; } = string.Empty;
    /// <summary>Platform subscription plan code (e.g. starter, growth) or empty.</summary>
    public string PlanCode { get; init; } = string.Empty;
    public bool IsActive { get; init; }
    public int ActiveStudentCount { get; init; }
    /// <summary>
    /// Usage limit paired with ActiveStudentCount; the row itself does not enforce that the count
    /// stays at or below this value.
    /// </summary>
    public int MaxActiveStudents { get; init; }
    public int StaffCount { get; init; }
    /// <summary>
    /// Staff limit paired with StaffCount, read as usage against the plan's allowance.
    /// </summary>
    public int MaxStaff { get; init; }
    public SubscriptionStatus SubscriptionStatus { get; init; }
    /// <summary>
    /// Nullable, so a subscription may have no end date.
    /// </summary>
    public DateTimeOffset? SubscriptionEndsAt { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
    /// <summary>True once personal data has been anonymised (billing-only row).</summary>
    public bool IsPurged { get; init; }
}
