/*
 * Authenticates group owners against stored password hashes and builds read-only views for a
 * school group: an owner profile and a dashboard. The dashboard first loads the group's schools.
 * It then runs one grouped query per metric, keyed by school id, and joins the results in memory,
 * filling any gaps with zero. Group totals are computed from the per-school rows, so they always
 * agree with them.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.GroupOwners;

public class GroupOwnerService : IGroupOwnerService
{
    private readonly IApplicationDbContext _db;
    private readonly IPasswordHasher<GroupOwner> _passwordHasher;

    public GroupOwnerService(IApplicationDbContext db, IPasswordHasher<GroupOwner> passwordHasher)
    {
        _db = db;
        _passwordHasher = passwordHasher;
    }

    public async Task<GroupOwner?> ValidateCredentialsAsync(string email, string password, CancellationToken cancellationToken = default)
    {
        // Only the input is trimmed; the query lowercases both sides, so the email match is
        // case-insensitive.
        var normalized = email.Trim();
        // Inactive owners are filtered out here, so they get the same null as an unknown email or
        // a wrong password, and callers cannot tell these cases apart.
        var owner = await _db.GroupOwners
            .FirstOrDefaultAsync(o => o.Email.ToLower() == normalized.ToLower() && o.IsActive, cancellationToken);
        if (owner == null)
        {
            return null;
        }

        // SuccessRehashNeeded counts as a successful login; the owner is returned and the stored
        // hash is left as it is.
        var result = _passwordHasher.VerifyHashedPassword(owner, owner.PasswordHash, password);
        return result == PasswordVerificationResult.Success
            || result == PasswordVerificationResult.SuccessRehashNeeded
            ? owner
            : null;
    }

    public async Task<Result<GroupOwnerProfileDto>> GetProfileAsync(Guid ownerId, CancellationToken cancellationToken = default)
    {
        // Projects straight into the DTO, so the school group name is read through the navigation
        // in the same query without loading the entity, and AsNoTracking keeps nothing in the
        // change tracker.
        var profile = await _db.GroupOwners
            .AsNoTracking()
            .Where(o => o.Id == ownerId)
            .Select(o => new GroupOwnerProfileDto
            {
                Id = o.Id,
                Name = o.Name,
                Email = o.Email,
                SchoolGroupId = o.SchoolGroupId,
                SchoolGroupName = o.SchoolGroup.Name,
            })
            .FirstOrDefaultAsync(cancellationToken);

        // An unknown owner id yields a failure result rather than null.
        return profile == null
            ? Result<GroupOwnerProfileDto>.Failure("Account not found.")
            : Result<GroupOwnerProfileDto>.Success(profile);
    }

    public async Task<Result<GroupDashboardDto>> GetDashboardAsync(Guid schoolGroupId, CancellationToken cancellationToken = default)
    {
        var schools = await _db.Schools
            .AsNoTracking()
            .Where(s => s.SchoolGroupId == schoolGroupId)
            .Select(s => new { s.Id, s.Name, s.Slug })
            .ToListAsync(cancellationToken);

        // A group with no schools returns an empty dashboard without running any of the metric
        // queries.
        if (schools.Count == 0)
        {
            return Result<GroupDashboardDto>.Success(new GroupDashboardDto());
        }

        // Materialized so the metric queries below can filter with Contains on an in-memory list.
        var schoolIds = schools.Select(s => s.Id).ToList();

        // Each metric query groups by SchoolId into a dictionary; a school with no matching rows
        // has no key and later reads as zero.
        var studentCounts = await _db.Students
            .Where(s => schoolIds.Contains(s.SchoolId) && s.Status == StudentStatus.Active)
            .GroupBy(s => s.SchoolId)
            .Select(g => new { SchoolId = g.Key, Count = g.Count() })
            .ToDictionaryAsync(x => x.SchoolId, x => x.Count, cancellationToken);

        var staffCounts = await _db.Staff
            .Where(s => schoolIds.Contains(s.SchoolId) && s.Status == StaffStatus.Active)
            .GroupBy(s => s.SchoolId)
            .Select(g => new { SchoolId = g.Key, Count = g.Count() })
            .ToDictionaryAsync(x => x.SchoolId, x => x.Count, cancellationToken);

        // Collected fees count only bills whose term is active, summing AmountPaid whatever the
        // bill's status.
        var feeCollected = await _db.StudentBills
            .Where(b => schoolIds.Contains(b.SchoolId) && b.Term!.IsActive)
            .GroupBy(b => b.SchoolId)
            .Select(g => new { SchoolId = g.Key, Total = g.Sum(b => b.AmountPaid) })
            .ToDictionaryAsync(x => x.SchoolId, x => x.Total, cancellationToken);

        // Arrears have no term filter: every bill not in Paid status adds its full AmountDue, from
        // any term.
        var arrears = await _db.StudentBills
            .Where(b => schoolIds.Contains(b.SchoolId) && b.Status != BillStatus.Paid)
            .GroupBy(b => b.SchoolId)
            .Select(g => new { SchoolId = g.Key, Total = g.Sum(b => b.AmountDue) })
            .ToDictionaryAsync(x => x.SchoolId, x => x.Total, cancellationToken);

        // Only years flagged IsCurrent count, so a school without a current year reports zero.
        var enrollmentThisYear = await _db.Enrollments
            .Where(e => schoolIds.Contains(e.SchoolId)
                && e.Status == EnrollmentStatus.Active
                && e.AcademicYear!.IsCurrent)
            .GroupBy(e => e.SchoolId)
            .Select(g => new { SchoolId = g.Key, Count = g.Count() })
            .ToDictionaryAsync(x => x.SchoolId, x => x.Count, cancellationToken);

        // For each school, the non-current year with the highest StartYear stands for last year;
        // of two past years with StartYear 3 and 4, the one with 4 is chosen. A school whose only
        // year is current has no entry here.
        var previousYearIds = await _db.AcademicYears
            .Where(a => schoolIds.Contains(a.SchoolId) && !a.IsCurrent)
            .GroupBy(a => a.SchoolId)
            .Select(g => new
            {
                SchoolId = g.Key,
                LatestYearId = g.OrderByDescending(a => a.StartYear).Select(a => a.Id).First(),
            })
            .ToListAsync(cancellationToken);

        // Keeps enrollments whose AcademicYearId is any of the ids picked above, then counts them
        // per school.
        var enrollmentLastYear = await _db.Enrollments
            .Where(e => schoolIds.Contains(e.SchoolId)
                && e.Status == EnrollmentStatus.Active
                && previousYearIds.Select(p => p.LatestYearId).Contains(e.AcademicYearId))
            .GroupBy(e => e.SchoolId)
            .Select(g => new { SchoolId = g.Key, Count = g.Count() })
            .ToDictionaryAsync(x => x.SchoolId, x => x.Count, cancellationToken);

        // One row per school, in the order the first query returned them; GetValueOrDefault turns
        // missing keys into 0.
        var schoolDtos = schools.Select(s => new GroupDashboardSchoolDto
        {
            SchoolId = s.Id,
            SchoolName = s.Name,
            Slug = s.Slug,
            ActiveStudentCount = studentCounts.GetValueOrDefault(s.Id),
            ActiveStaffCount = staffCounts.GetValueOrDefault(s.Id),
            FeeCollectedThisTerm = feeCollected.GetValueOrDefault(s.Id),
            ArrearsOutstanding = arrears.GetValueOrDefault(s.Id),
            EnrollmentThisYear = enrollmentThisYear.GetValueOrDefault(s.Id),
            EnrollmentLastYear = enrollmentLastYear.GetValueOrDefault(s.Id),
        }).ToList();

        // Combined figures are sums of the rows rather than separate queries; schools with 120 and
        // 80 active students give 200.
        var totals = new GroupDashboardTotalsDto
        {
            ActiveStudentCount = schoolDtos.Sum(s => s.ActiveStudentCount),
            ActiveStaffCount = schoolDtos.Sum(s => s.ActiveStaffCount),
            FeeCollectedThisTerm = schoolDtos.Sum(s => s.FeeCollectedThisTerm),
            ArrearsOutstanding = schoolDtos.Sum(s => s.ArrearsOutstanding),
            EnrollmentThisYear = schoolDtos.Sum(s => s.EnrollmentThisYear),
            EnrollmentLastYear = schoolDtos.Sum(s => s.EnrollmentLastYear),
        };

        return Result<GroupDashboardDto>.Success(new GroupDashboardDto
        {
            Schools = schoolDtos,
            Combined = totals,
        });
    }
}
