/*
 * Builds a per-school dashboard of counts, money totals, pending approval queues and "recent"
 * lists, and keeps the result in the shared app cache for a short time. GetAsync checks the cache
 * first and calls BuildAsync only on a miss, then stores what was built. BuildAsync first fetches
 * one summary row of counts and plan data, derives the plan limits from it, and runs several
 * further read-only queries, including per-class pending lists and the five newest records of
 * several kinds. It then assembles them into one SchoolDashboardDto.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Constants;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Dashboard;

/// <summary>
/// Holds only the injected database context and cache, so instances keep no per-request state of
/// their own.
/// </summary>
public class SchoolDashboardService(IApplicationDbContext db, IAppCache cache) : ISchoolDashboardService
{
    private readonly IApplicationDbContext _db = db;
    private readonly IAppCache _cache = cache;
    /// <summary>
    /// Dashboards can be up to 30 seconds stale, because a cached entry is returned without
    /// checking the database.
    /// </summary>
    private static readonly TimeSpan CacheDuration = TimeSpan.FromSeconds(30);

    /// <summary>
    /// On a hit the cached DTO is returned as is. On a miss the dashboard is built and stored under
    /// the same key before returning. A school that does not exist yields an empty DTO, which is
    /// cached like any other result.
    /// </summary>
    public async Task<SchoolDashboardDto> GetAsync(Guid schoolId, CancellationToken cancellationToken = default)
    {
        var cached = await _cache.GetAsync<SchoolDashboardDto>(CacheKey(schoolId), cancellationToken);
        if (cached is not null) return cached;
        var dto = await BuildAsync(schoolId, cancellationToken);
        await _cache.SetAsync(CacheKey(schoolId), dto, CacheDuration, cancellationToken);
        return dto;
    }

    /// <summary>
    /// One cache entry per school, keyed by its id, so dashboards of different schools never share
    /// an entry.
    /// </summary>
    private static string CacheKey(Guid schoolId)
    {
        return $"dashboard:school:{schoolId}";
    }

    /// <summary>
    /// Every query is filtered by schoolId and uses AsNoTracking, since the results are only read
    /// and projected into DTOs.
    /// </summary>
    private async Task<SchoolDashboardDto> BuildAsync(Guid schoolId, CancellationToken cancellationToken)
    {
        // All the counts and sums are nested in a single projection over the one matching school
        // row. They come back together with the plan data rather than as separate calls.
        // ParentCount counts each parent id once even when linked to several children, and
        // includes parents of archived students. Collected sums AmountPaid over all bills, while
        // outstanding skips cancelled bills. A low-stock variant with threshold 10 and 10 on hand
        // counts. CurrentAcademicYearId is cast to Guid? so a school without a current year gives
        // null rather than an empty Guid.
        var summary = await _db.Schools.AsNoTracking()
            .Where(s => s.Id == schoolId)
            .Select(s => new
            {
                Overrides = new PlanOverrides
                {
                    MaxActiveStudents = s.MaxActiveStudentsOverride,
                    MaxStaff = s.MaxStaffOverride,
                    RecordRetentionYears = s.RecordRetentionYearsOverride,
                    FeeManagementEnabled = s.FeeManagementEnabledOverride,
                    ParentPortalEnabled = s.ParentPortalEnabledOverride,
                    CustomDomainEnabled = s.CustomDomainEnabledOverride,
                },
                Plan = s.PlanRef != null
                    ? new PlanSnapshot
                    {
                        StudentCount = s.PlanRef.StudentCount,
                        StaffCount = s.PlanRef.StaffCount,
                        RecordYears = s.PlanRef.RecordYears,
                        FeeBillingEnabled = s.PlanRef.FeeBillingEnabled,
                        ParentPortalEnabled = s.PlanRef.ParentPortalEnabled,
                        CustomDomainEnabled = s.PlanRef.CustomDomainEnabled,
                    }
                    : null,
                StudentCount = _db.Students.Count(x => x.SchoolId == schoolId && !x.IsArchived),
                StaffCount = _db.Staff.Count(x => x.SchoolId == schoolId),
                UserCount = _db.SchoolUsers.Count(x => x.SchoolId == schoolId),
                ClassRoomCount = _db.ClassRooms.Count(x => x.SchoolId == schoolId),
                FeeCategoryCount = _db.FeeCategories.Count(x => x.SchoolId == schoolId),
                FeeTemplateCount = _db.FeeTemplates.Count(x => x.SchoolId == schoolId),
                SubjectCount = _db.Subjects.Count(x => x.SchoolId == schoolId),
                ParentCount = _db.ParentStudents.Where(ps => _db.Students.Any(st => st.Id == ps.StudentId && st.SchoolId == schoolId)).Select(ps => ps.ParentId).Distinct().Count(),
                LowStockInventoryCount = _db.InventoryItemVariants.Count(v => v.Item.SchoolId == schoolId && v.IsActive && v.ReorderThreshold != null && v.QuantityOnHand <= v.ReorderThreshold),
                PendingAdmissionApplicationsCount = _db.AdmissionApplications.Count(a => a.SchoolId == schoolId && (a.Status == Domain.Enums.AdmissionApplicationStatus.Submitted || a.Status == Domain.Enums.AdmissionApplicationStatus.UnderReview)),
                BillCount = _db.StudentBills.Count(b => b.SchoolId == schoolId),
                PendingBillsCount = _db.StudentBills.Count(b => b.SchoolId == schoolId && (b.Status == Domain.Enums.BillStatus.Pending || b.Status == Domain.Enums.BillStatus.PartiallyPaid)),
                TotalOutstandingAmount = _db.StudentBills.Where(b => b.SchoolId == schoolId && b.Status != Domain.Enums.BillStatus.Cancelled).Sum(b => b.AmountDue),
                TotalCollectedAmount = _db.StudentBills.Where(b => b.SchoolId == schoolId).Sum(b => b.AmountPaid),
                TotalExpensesAmount = _db.Expenses.Where(e => e.SchoolId == schoolId).Sum(e => e.AmountMinor),
                PaymentCount = _db.FeePayments.Count(p => p.SchoolId == schoolId),
                CurrentAcademicYearId = _db.AcademicYears.Where(a => a.SchoolId == schoolId && a.IsCurrent).Select(a => (Guid?)a.Id).FirstOrDefault(),
            })
            .FirstOrDefaultAsync(cancellationToken);
        // No school row means none of the later queries are run.
        if (summary is null) return new SchoolDashboardDto();

        // The school's overrides and its plan, which may be null, are combined by
        // School.ResolveLimits. Only the resulting retention years are used here.
        var limits = School.ResolveLimits(summary.Overrides, summary.Plan);
        var retention = limits.RecordRetentionYears;
        // Archived students are counted separately because the summary's StudentCount excludes
        // them.
        var archivedStudents = _db.Students.AsNoTracking()
            .Where(s => s.SchoolId == schoolId && s.IsArchived);
        // Retention values from 1 to 999 narrow the count to recently archived students. Zero,
        // negative or very large values leave every archived student counted.
        if (retention > 0 && retention < 1000)
        {
            // With retention 3, only students archived within the last three years count. Those
            // with no ArchivedAt are dropped.
            var cutoff = DateTimeOffset.UtcNow.AddYears(-retention);
            archivedStudents = archivedStudents.Where(s => s.ArchivedAt != null && s.ArchivedAt >= cutoff);
        }
        // The query is only built up to this point and runs here, with the retention filter
        // applied or not.
        var archivedStudentCount = await archivedStudents.CountAsync(cancellationToken);

        var activeYearId = summary.CurrentAcademicYearId;
        // Only Submitted assessments whose enrollment falls in the current academic year are counted.
        // When the school has no current year, activeYearId is null, no enrollment matches and the
        // list comes back empty, so the total is 0.
        var pendingAssessmentsPerClass = await _db.StudentAssessments.AsNoTracking()
            .Where(a => a.SchoolId == schoolId && a.Status == Domain.Enums.ApprovalStatus.Submitted)
            .Join(_db.Enrollments, a => a.EnrollmentId, e => e.Id, (a, e) => new { e.ClassRoomId, e.AcademicYearId })
            .Where(x => x.AcademicYearId == activeYearId)
            .Join(_db.ClassRooms, x => x.ClassRoomId, c => c.Id, (x, c) => new { c.Id, c.ClassName })
            .GroupBy(x => new { x.Id, x.ClassName })
            .Select(g => new ClassPendingAssessmentsDto
            {
                ClassRoomId = g.Key.Id,
                ClassName = g.Key.ClassName,
                PendingCount = g.Count(),
            })
            .OrderByDescending(x => x.PendingCount)
            .ToListAsync(cancellationToken);
        // The total is summed in memory from the per-class rows, so it always matches the list
        // shown. Assessments whose classroom does not join are left out of both.
        var pendingAssessmentsCount = pendingAssessmentsPerClass.Sum(x => x.PendingCount);

        // This follows the same rules as the assessment query: Submitted remarks in the current
        // academic year, grouped by classroom with the busiest classes first.
        var pendingRemarksPerClass = await _db.StudentRemarks.AsNoTracking()
            .Where(r => r.SchoolId == schoolId && r.Status == Domain.Enums.ApprovalStatus.Submitted)
            .Join(_db.Enrollments, r => r.EnrollmentId, e => e.Id, (r, e) => new { e.ClassRoomId, e.AcademicYearId })
            .Where(x => x.AcademicYearId == activeYearId)
            .Join(_db.ClassRooms, x => x.ClassRoomId, c => c.Id, (x, c) => new { c.Id, c.ClassName })
            .GroupBy(x => new { x.Id, x.ClassName })
            .Select(g => new ClassPendingRemarksDto
            {
                ClassRoomId = g.Key.Id,
                ClassName = g.Key.ClassName,
                PendingCount = g.Count(),
            })
            .OrderByDescending(x => x.PendingCount)
            .ToListAsync(cancellationToken);
        // Same in-memory total as for assessments, kept consistent with the per-class remarks
        // list.
        var pendingRemarksCount = pendingRemarksPerClass.Sum(x => x.PendingCount);

        // The five newest payments by CreatedAt, not PaymentDate. The student name is joined as
        // first name, a space, then last name, and amounts go through Money.ToMajor.
        var recentPayments = await _db.FeePayments.AsNoTracking()
            .Where(p => p.SchoolId == schoolId)
            .OrderByDescending(p => p.CreatedAt)
            .Take(5)
            .Select(p => new RecentPaymentDto
            {
                Id = p.Id,
                StudentId = p.StudentId,
                StudentName = p.Student.FirstName + " " + p.Student.LastName,
                BillNumber = p.StudentBill.BillNumber,
                AmountPaid = Money.ToMajor(p.AmountPaid),
                Method = p.Method.ToString(),
                PaymentDate = p.PaymentDate,
                CreatedAt = p.CreatedAt,
            })
            .ToListAsync(cancellationToken);

        // The five newest fee audit entries. BillNumber is null when an entry has no bill
        // attached. Actor is kept raw here so it can be resolved to a display name below.
        var recentFeeAudits = await _db.FeeAuditLogs.AsNoTracking()
            .Where(a => a.SchoolId == schoolId)
            .OrderByDescending(a => a.CreatedAt)
            .Take(5)
            .Select(a => new
            {
                a.Id,
                a.Action,
                BillNumber = a.StudentBill != null ? a.StudentBill.BillNumber : null,
                a.Actor,
                a.Amount,
                a.OldAmount,
                a.CreatedAt,
            })
            .ToListAsync(cancellationToken);
        // The literal "System" actor is excluded from the lookup since it is not a user email.
        // Duplicates are removed first.
        var auditActorEmails = recentFeeAudits
            .Select(a => a.Actor)
            .Distinct()
            .Where(a => a != "System")
            .ToList();
        // The user lookup is skipped entirely when there are no emails to resolve. The lookup is
        // limited to this school's users, mapping email to display name.
        Dictionary<string, string> actorNames = auditActorEmails.Count == 0
            ? []
            : await _db.SchoolUsers.AsNoTracking()
                .Where(u => u.SchoolId == schoolId && auditActorEmails.Contains(u.Email))
                .ToDictionaryAsync(u => u.Email, u => u.Name, cancellationToken);
        // Names are applied in memory after both queries. An actor email with no matching user in
        // this school is shown as the raw email, and "System" stays "System".
        var recentFeeAuditsDto = recentFeeAudits.Select(a => new RecentFeeAuditDto
        {
            Id = a.Id,
            Action = a.Action.ToString(),
            BillNumber = a.BillNumber,
            ActorName = a.Actor == "System" ? "System" : actorNames.GetValueOrDefault(a.Actor, a.Actor),
            Amount = Money.ToMajor(a.Amount),
            OldAmount = Money.ToMajor(a.OldAmount),
            CreatedAt = a.CreatedAt,
        }).ToList();

        // The five newest non-archived students, with the class name taken through each student's
        // CurrentClass navigation.
        var recentStudents = await _db.Students.AsNoTracking()
            .Where(s => s.SchoolId == schoolId && !s.IsArchived)
            .OrderByDescending(s => s.CreatedAt)
            .Take(5)
            .Select(s => new RecentStudentDto
            {
                Id = s.Id,
                ImageUrl = s.ImageUrl,
                FirstName = s.FirstName,
                LastName = s.LastName,
                ClassName = s.CurrentClass.ClassName,
                CreatedAt = s.CreatedAt,
            })
            .ToListAsync(cancellationToken);

        // The five newest staff members of the school, with first and last name joined by a space.
        var recentStaff = await _db.Staff.AsNoTracking()
            .Where(s => s.SchoolId == schoolId)
            .OrderByDescending(s => s.CreatedAt)
            .Take(5)
            .Select(s => new RecentStaffDto
            {
                Id = s.Id,
                ImageUrl = s.ImageUrl,
                FullName = s.FirstName + " " + s.LastName,
                PhoneNumber = s.PhoneNumber,
                CreatedAt = s.CreatedAt,
            })
            .ToListAsync(cancellationToken);

        // The five newest school users. PermissionCount is the length of the user's Permissions
        // array, not a lookup of what each permission allows.
        var recentUsers = await _db.SchoolUsers.AsNoTracking()
            .Where(u => u.SchoolId == schoolId)
            .OrderByDescending(u => u.CreatedAt)
            .Take(5)
            .Select(u => new RecentUserDto
            {
                Name = u.Name,
                Role = u.Role.ToString(),
                PermissionCount = u.Permissions.Length,
                Email = u.Email,
            })
            .ToListAsync(cancellationToken);

        // Counts come straight from the summary row, except the archived and pending values
        // computed above. The three money totals are converted with Money.ToMajor at this point.
        return new SchoolDashboardDto
        {
            StudentCount = summary.StudentCount,
            ArchivedStudentCount = archivedStudentCount,
            StaffCount = summary.StaffCount,
            UserCount = summary.UserCount,
            ClassRoomCount = summary.ClassRoomCount,
            FeeCategoryCount = summary.FeeCategoryCount,
            FeeTemplateCount = summary.FeeTemplateCount,
            SubjectCount = summary.SubjectCount,
            ParentCount = summary.ParentCount,
            LowStockInventoryCount = summary.LowStockInventoryCount,
            PendingAssessmentsCount = pendingAssessmentsCount,
            PendingAssessmentsPerClass = pendingAssessmentsPerClass,
            PendingRemarksCount = pendingRemarksCount,
            PendingRemarksPerClass = pendingRemarksPerClass,
            PendingAdmissionApplicationsCount = summary.PendingAdmissionApplicationsCount,
            BillCount = summary.BillCount,
            PendingBillsCount = summary.PendingBillsCount,
            PaymentCount = summary.PaymentCount,
            TotalOutstandingAmount = Money.ToMajor(summary.TotalOutstandingAmount),
            TotalCollectedAmount = Money.ToMajor(summary.TotalCollectedAmount),
            TotalExpensesAmount = Money.ToMajor(summary.TotalExpensesAmount),
            RecentPayments = recentPayments,
            RecentFeeAudits = recentFeeAuditsDto,
            RecentStudents = recentStudents,
            RecentStaff = recentStaff,
            RecentUsers = recentUsers,
        };
    }
}
