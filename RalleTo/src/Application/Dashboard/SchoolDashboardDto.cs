/*
 * Immutable records that carry one school's admin dashboard snapshot: counts, money totals,
 * per-class breakdowns of pending assessments and remarks, and recent-activity lists. Every
 * property is init-only, so a dashboard is filled in one object initializer and not changed
 * afterwards.
 */
using System;
using System.Collections.Generic;

namespace RalleTo.Application.Dashboard;

/// <summary>
/// Admin dashboard statistics for a school (tenant).
/// </summary>
public record SchoolDashboardDto
{
    public int StudentCount { get; init; }
    public int ArchivedStudentCount { get; init; }
    public int StaffCount { get; init; }
    public int UserCount { get; init; }
    public int ClassRoomCount { get; init; }
    public int FeeCategoryCount { get; init; }
    public int FeeTemplateCount { get; init; }
    public int SubjectCount { get; init; }
    public int ParentCount { get; init; }

    // Pending tasks
    public int PendingAssessmentsCount { get; init; }
    /// <summary>
    /// The empty-array default means a dashboard built without this data still yields an empty list
    /// rather than null. Record equality compares such lists by reference, not by their contents.
    /// </summary>
    public IReadOnlyList<ClassPendingAssessmentsDto> PendingAssessmentsPerClass { get; init; } = Array.Empty<ClassPendingAssessmentsDto>();
    public int PendingRemarksCount { get; init; }
    public IReadOnlyList<ClassPendingRemarksDto> PendingRemarksPerClass { get; init; } = Array.Empty<ClassPendingRemarksDto>();
    public int PendingAdmissionApplicationsCount { get; init; }
    public int LowStockInventoryCount { get; init; }
    public int BillCount { get; init; }
    public int PendingBillsCount { get; init; }
    public int PaymentCount { get; init; }
    public decimal TotalOutstandingAmount { get; init; }
    public decimal TotalCollectedAmount { get; init; }
    public decimal TotalExpensesAmount { get; init; }
    public IReadOnlyList<RecentPaymentDto> RecentPayments { get; init; } = Array.Empty<RecentPaymentDto>();
    public IReadOnlyList<RecentFeeAuditDto> RecentFeeAudits { get; init; } = Array.Empty<RecentFeeAuditDto>();

    // Recency metadata
    public IReadOnlyList<RecentStudentDto> RecentStudents { get; init; } = Array.Empty<RecentStudentDto>();
    public IReadOnlyList<RecentStaffDto> RecentStaff { get; init; } = Array.Empty<RecentStaffDto>();
    public IReadOnlyList<RecentUserDto> RecentUsers { get; init; } = Array.Empty<RecentUserDto>();
}

/// <summary>
/// This row has the same shape as ClassPendingRemarksDto, but it is a separate type. Rows from the
/// two lists are never equal to each other, even with identical values.
/// </summary>
public record ClassPendingAssessmentsDto
{
    public Guid ClassRoomId { get; init; }
    public string ClassName { get; init; } = string.Empty;
    /// <summary>
    /// This is expected to add up with the other rows toward PendingAssessmentsCount, but nothing
    /// here enforces that.
    /// </summary>
    public int PendingCount { get; init; }
}

public record ClassPendingRemarksDto
{
    public Guid ClassRoomId { get; init; }
    public string ClassName { get; init; } = string.Empty;
    public int PendingCount { get; init; }
}
