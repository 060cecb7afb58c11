/*
 * Picks the school account a platform admin will act as, builds that account's principal, and
 * records the hop before returning the session details. PrepareAsync loads the school, resolves
 * the target account, calls SchoolPrincipalFactory, then saves an ImpersonationAudit row through
 * the injected IApplicationDbContext. A successful result is returned only after that row is
 * saved. GetAuditAsync reads those rows back in pages, newest first.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.Identity;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Impersonation;

public record ImpersonationAuditDto
{
    public Guid Id { get; init; }

    public string PlatformAdminEmail { get; init; } = string.Empty;

    public Guid SchoolId { get; init; }

    public string SchoolName { get; init; } = string.Empty;

    public string SchoolUserEmail { get; init; } = string.Empty;

    public DateTimeOffset StartedAt { get; init; }

    public DateTimeOffset ExpiresAt { get; init; }
}

/// <summary>Where the platform admin should be sent to activate a prepared impersonation.</summary>
public record ImpersonationResultDto
{
    public string Url { get; init; } = string.Empty;

    public Guid SchoolId { get; init; }

    public string SchoolName { get; init; } = string.Empty;

    public string Slug { get; init; } = string.Empty;

    public Guid ImpersonatedUserId { get; init; }

    public string ImpersonatedUserEmail { get; init; } = string.Empty;

    public string ImpersonatedUserName { get; init; } = string.Empty;
}

/// <summary>
/// The platform-admin → tenant hop. A Platform Admin lives outside the tenant system (no
/// <c>SchoolUser</c>), so this service picks a school's <c>SchoolUser</c> and produces the
/// principal for an impersonated session as them.
/// </summary>
public class ImpersonationService : IImpersonationService
{
    private readonly IApplicationDbContext _db;

    /// <summary>
    /// Sets the ExpiresAt written into each audit row, 30 minutes after StartedAt; this service
    /// only records the value and does not enforce it.
    /// </summary>
    private static readonly TimeSpan ImpersonationDuration = TimeSpan.FromMinutes(30);

    public ImpersonationService(IApplicationDbContext db) => _db = db;

    public async Task<Result<ImpersonationContext>> PrepareAsync(
        Guid schoolId, Guid? userId, string scheme,
        Guid platformAdminId, string platformAdminEmail,
        CancellationToken cancellationToken = default)
    {
        // PlanRef is loaded with the school. An unknown schoolId ends the call with a failure
        // before anything is written.
        var school = await _db.Schools
            .Include(s => s.PlanRef)
            .FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);

        if (school is null)
            return Result<ImpersonationContext>.Failure("School not found.");

        // Without an explicit account, the session runs as the school's OWNER.
        var id = userId ?? await _db.SchoolUsers
            .Where(u => u.SchoolId == school.Id && u.Role == SchoolUserRole.SchoolAdmin && u.IsActive)
            .OrderBy(u => u.CreatedAt)
            .Select(u => (Guid?)u.Id)
            .FirstOrDefaultAsync(cancellationToken);

        // Without a userId, id is the earliest-created active SchoolAdmin of the school, or null
        // if there is none. A null id matches no row, so it reaches the failure below. The
        // IsActive filter also turns an explicitly given inactive account into that same failure.
        var owner = await _db.SchoolUsers
            .FirstOrDefaultAsync(u => u.Id == id && u.IsActive, cancellationToken);

        if (owner is null)
            return Result<ImpersonationContext>.Failure("School owner account not found.");

        // The principal is the impersonated account's own; the sign-in ticket adds the platform
        // admin as the impersonator, so the session stays traceable to the admin.
        var principal = SchoolPrincipalFactory.Create(
            owner, school.GetEffectiveLimits(), scheme,
            school.SubscriptionEndsAt, setupComplete: school.SetupCompletedAt is not null);

        // The school name and account email are copied as text into the row, so GetAuditAsync can
        // list them straight from the audit table.
        var claim = new ImpersonationAudit
        {
            Id = Guid.NewGuid(),
            PlatformAdminId = platformAdminId,
            PlatformAdminEmail = platformAdminEmail,
            SchoolId = school.Id,
            SchoolName = school.Name,
            SchoolUserId = owner.Id,
            SchoolUserEmail = owner.Email,
            StartedAt = DateTimeOffset.UtcNow,
            ExpiresAt = DateTimeOffset.UtcNow + ImpersonationDuration
        };

        _db.ImpersonationAudits.Add(claim);
        // The save comes before the success result is built, so if SaveChangesAsync throws, the
        // caller gets no context.
        await _db.SaveChangesAsync(cancellationToken);

        // Slug is asserted non-null with the ! operator. Domain may stay null.
        return Result<ImpersonationContext>.Success(new ImpersonationContext
        {
            Principal = principal,
            SchoolId = school.Id,
            SchoolUserId = owner.Id,
            Email = owner.Email,
            Name = owner.Name,
            SchoolName = school.Name,
            Slug = school.Slug!,
            Domain = school.Domain
        });
    }

    public async Task<PagedResult<ImpersonationAuditDto>> GetAuditAsync(
        int page = 1, int pageSize = 20, CancellationToken cancellationToken = default)
    {
        // Out-of-range input is coerced rather than rejected. For example, page 0 becomes 1,
        // pageSize 500 becomes 100, and pageSize 0 becomes 1.
        page = Math.Max(1, page);
        pageSize = Math.Clamp(pageSize, 1, 100);

        var query = _db.ImpersonationAudits.OrderByDescending(a => a.StartedAt);
        // Counts the whole log before paging. For example, 45 rows at pageSize 20 lets the caller
        // derive three pages holding 20, 20 and 5 rows.
        var totalCount = await query.CountAsync(cancellationToken);

        // With page 3 and pageSize 20, this skips 40 rows. The Select runs inside the query, so
        // only the DTO's columns are read.
        var items = await query
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .Select(a => new ImpersonationAuditDto
            {
                Id = a.Id,
                PlatformAdminEmail = a.PlatformAdminEmail,
                SchoolId = a.SchoolId,
                SchoolName = a.SchoolName,
                SchoolUserEmail = a.SchoolUserEmail,
                StartedAt = a.StartedAt,
                ExpiresAt = a.ExpiresAt
            })
            .ToListAsync(cancellationToken);

        // Returns the coerced page and pageSize, which can differ from the values the caller
        // passed.
        return new PagedResult<ImpersonationAuditDto>
        {
            Items = items,
            Page = page,
            PageSize = pageSize,
            TotalCount = totalCount
        };
    }
}
