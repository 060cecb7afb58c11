/*
 * Lets platform administrators manage schools: paged listing and detail views, plan and feature
 * overrides, activation, subscription terms, school and parent-portal custom domains, and the
 * deletion lifecycle of approving, cancelling, retrying and hard-deleting. Each mutation loads the
 * tracked School, changes it, saves, and only then touches outside state. Plan, subscription and
 * purge-approval changes, and activation changes, bump the school's auth epoch and raise a
 * platform notification, while the domain methods invalidate the custom domain registry instead.
 * Successful school updates return a fresh PlatformSchoolDetailDto built by MapDetailAsync after
 * the save, and deletion methods return a SchoolDeletionRequestAdminDto built by
 * MapDeletionRequest.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.Identity;
using RalleTo.Application.PlatformNotifications;
using RalleTo.Application.Subscriptions;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;

namespace RalleTo.Application.Platform;

public class PlatformSchoolService : IPlatformSchoolService
{
    private readonly IApplicationDbContext _db;
    private readonly IPlatformNotifier _notifier;
    /// <summary>
    /// Invalidate is called after each Domain or ParentDomain save in the four domain methods, so
    /// later lookups can see the new value.
    /// </summary>
    private readonly ICustomDomainRegistry _customDomains;
    /// <summary>
    /// Used only by CancelDeletionRequestAsync, to bill a reactivated school whose subscription has
    /// lapsed or has no end date.
    /// </summary>
    private readonly ISubscriptionRenewalInvoiceService _renewalInvoices;
    /// <summary>
    /// Sends the deletion-cancelled email to each SchoolAdmin user in CancelDeletionRequestAsync.
    /// </summary>
    private readonly IEmailSender _email;
    private readonly IAuthEpochService _epochs;

    public PlatformSchoolService(
        IApplicationDbContext db,
        IPlatformNotifier notifier,
        ICustomDomainRegistry customDomains,
        ISubscriptionRenewalInvoiceService renewalInvoices,
        IEmailSender email,
        IAuthEpochService epochs)
    {
        _db = db;
        _notifier = notifier;
        _customDomains = customDomains;
        _renewalInvoices = renewalInvoices;
        _email = email;
        _epochs = epochs;
    }

    public async Task<PagedResult<PlatformSchoolListItemDto>> GetAllAsync(
        int page = 1,
        int pageSize = 20,
        SchoolSearchField? searchField = null,
        string? search = null,
        Guid? planId = null,
        CancellationToken cancellationToken = default)
    {
        // Normalises paging: a page of 0 or below becomes 1, a pageSize of 500 becomes 100 and 0
        // becomes 1, so Skip never goes negative and a page never exceeds 100 rows.
        page = Math.Max(1, page);
        pageSize = Math.Clamp(pageSize, 1, 100);

        // PlanRef is included so PlanCode can be read from each row; AsNoTracking is applied
        // later, before the rows are materialised.
        var query = _db.Schools.Include(s => s.PlanRef).AsQueryable();

        if (planId.HasValue)
            query = query.Where(s => s.PlanId == planId.Value);

        // A search needs both a field and non-blank text; a null field or whitespace-only text
        // leaves the query unfiltered.
        if (searchField.HasValue && !string.IsNullOrWhiteSpace(search))
        {
            // Phone and Email are nullable, so those branches exclude null columns first; ILike is
            // a case-insensitive LIKE, with backslash passed as its escape character.
            var pattern = SearchPattern.Contains(search);
            switch (searchField.Value)
            {
                case SchoolSearchField.Phone:
                    query = query.Where(s => s.Phone != null && EF.Functions.ILike(s.Phone, pattern, "\\"));
                    break;
                case SchoolSearchField.Email:
                    query = query.Where(s => s.Email != null && EF.Functions.ILike(s.Email, pattern, "\\"));
                    break;
                // Any other SchoolSearchField value, including a name search, matches against
                // Name.
                default:
                    query = query.Where(s => EF.Functions.ILike(s.Name, pattern, "\\"));
                    break;
            }
        }

        // Counted on the filtered query before paging, so TotalCount covers every match rather
        // than just this page.
        var totalCount = await query.CountAsync(cancellationToken);

        // Newest schools first; for page 3 with pageSize 20 this skips 40 rows and takes up to 20.
        var schools = await query
            .AsNoTracking()
            .OrderByDescending(s => s.CreatedAt)
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .ToListAsync(cancellationToken);

        // Only the ids on this page feed the count queries below, so each runs once with an IN
        // list instead of once per school.
        var schoolIds = schools.Select(s => s.Id).ToList();

        // Active students per school in one grouped query; a school with no active students gets
        // no entry and falls back to 0 below.
        var studentCounts = await _db.Students
            .AsNoTracking()
            .Where(s => schoolIds.Contains(s.SchoolId) && s.Status == RalleTo.Domain.Enums.StudentStatus.Active)
            .GroupBy(s => s.SchoolId)
            .Select(g => new { SchoolId = g.Key, Count = g.Count() })
            .ToDictionaryAsync(x => x.SchoolId, x => x.Count, cancellationToken);

        // Same grouping for active staff, with the same fallback to 0.
        var staffCounts = await _db.Staff
            .AsNoTracking()
            .Where(s => schoolIds.Contains(s.SchoolId) && s.Status == StaffStatus.Active)
            .GroupBy(s => s.SchoolId)
            .Select(g => new { SchoolId = g.Key, Count = g.Count() })
            .ToDictionaryAsync(x => x.SchoolId, x => x.Count, cancellationToken);

        // Which of these schools have already been purged — so the dashboard list
        // can show a "Purged" badge informing the admin the school is gone.
        var purgedSchoolIds = await _db.SchoolDeletionRequests
            .AsNoTracking()
            .Where(d => schoolIds.Contains(d.SchoolId) && d.Status == DeletionRequestStatus.Purged)
            .Select(d => d.SchoolId)
            .ToHashSetAsync(cancellationToken);

        // Built in memory from the loaded page and the three lookups, keeping the page's CreatedAt
        // order.
        var items = schools.Select(s =>
        {
            var limits = s.GetEffectiveLimits();
            var activeStudentCount = studentCounts.GetValueOrDefault(s.Id, 0);
            var staffCount = staffCounts.GetValueOrDefault(s.Id, 0);

            // PlanCode becomes an empty string when the school has no PlanRef.
            return new PlatformSchoolListItemDto
            {
                Id = s.Id,
                Name = s.Name,
                Slug = s.Slug,
                PlanCode = s.PlanRef?.Code ?? string.Empty,
                IsActive = s.IsActive,
                ActiveStudentCount = activeStudentCount,
                MaxActiveStudents = limits.MaxActiveStudents,
                StaffCount = staffCount,
                MaxStaff = limits.MaxStaff,
                SubscriptionStatus = s.SubscriptionStatus,
                SubscriptionEndsAt = s.SubscriptionEndsAt,
                CreatedAt = s.CreatedAt,
                IsPurged = purgedSchoolIds.Contains(s.Id),
            };
        }).ToList();

        // Page and PageSize in the result are the normalised values, not the caller's raw
        // arguments.
        return new PagedResult<PlatformSchoolListItemDto>
        {
            Items = items,
            Page = page,
            PageSize = pageSize,
            TotalCount = totalCount,
        };
    }

    public async Task<PlatformSchoolDetailDto?> GetByIdAsync(Guid schoolId, CancellationToken cancellationToken = default)
    {
        // Read-only lookup: untracked, and it yields null rather than a failure Result when the id
        // is unknown.
        var school = await _db.Schools
            .AsNoTracking()
            .Include(s => s.PlanRef)
            .FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);

        return school is null ? null : await MapDetailAsync(school, cancellationToken);
    }

    public async Task<Result<PlatformSchoolDetailDto>> UpdatePlanAsync(Guid schoolId, UpdateSchoolPlanRequest request, CancellationToken cancellationToken = default)
    {
        // Loaded tracked so the assignments below are written by SaveChangesAsync.
        var school = await _db.Schools.Include(s => s.PlanRef).FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null)
            return Result<PlatformSchoolDetailDto>.Failure("School not found.");
        // Captured before PlanRef is reassigned below, since afterwards the old plan's code is no
        // longer reachable from the school.
        var oldPlanCode = school.PlanRef?.Code;

        // If the plan is missing, nothing on the school has been changed yet, so returning early
        // leaves it as it was.
        var plan = await _db.Plans.FirstOrDefaultAsync(p => p.Id == request.PlanId, cancellationToken);
        if (plan is null)
            return Result<PlatformSchoolDetailDto>.Failure("Plan not found.");

        // Both the key and the navigation are set so PlanRef.Code and GetEffectiveLimits see the
        // new plan straight away, without a reload.
        school.PlanId = plan.Id;
        school.PlanRef = plan;
        // Every override is overwritten from the request, so callers must send the full set; any
        // field left at its default replaces the stored override.
        school.MaxActiveStudentsOverride = request.MaxActiveStudentsOverride;
        school.MaxStaffOverride = request.MaxStaffOverride;
        school.RecordRetentionYearsOverride = request.RecordRetentionYearsOverride;
        school.FeeManagementEnabledOverride = request.FeeManagementEnabledOverride;
        school.ParentPortalEnabledOverride = request.ParentPortalEnabledOverride;
        school.CustomDomainEnabledOverride = request.CustomDomainEnabledOverride;
        school.PayrollEnabledOverride = request.PayrollEnabledOverride;
        school.ExpenseTrackingEnabledOverride = request.ExpenseTrackingEnabledOverride;
        school.InventoryManagementEnabledOverride = request.InventoryManagementEnabledOverride;
        school.AiDraftingEnabledOverride = request.AiDraftingEnabledOverride;
        school.WhatsAppNotificationsEnabledOverride = request.WhatsAppNotificationsEnabledOverride;
        school.AssessEnabledOverride = request.AssessEnabledOverride;

        await _db.SaveChangesAsync(cancellationToken);

        // New limits/features take effect immediately, not at the next login.
        await _epochs.BumpSchoolAsync(school.Id);

        // Case-insensitive comparison where two nulls count as equal, so changing only overrides,
        // or moving to a plan with the same code, raises no notification. Example: an old code of
        // null and a new code "basic" gives "Plan changed from (none) to basic."
        if (!string.Equals(oldPlanCode, school.PlanRef?.Code, StringComparison.OrdinalIgnoreCase))
        {
            await _notifier.NotifyAsync(
                "school.updated",
                $"{school.Name}: plan linkage changed",
                $"Plan changed from {oldPlanCode ?? "(none)"} to {school.PlanRef?.Code ?? "(none)"}.",
                school.Id,
                cancellationToken: cancellationToken);
        }

        // Mapped from the tracked entity after the save, so the limits shown reflect the new plan
        // and overrides.
        return Result<PlatformSchoolDetailDto>.Success(await MapDetailAsync(school, cancellationToken));
    }

    public async Task<Result<PlatformSchoolDetailDto>> SetActiveAsync(
        Guid schoolId,
        bool isActive,
        CancellationToken cancellationToken = default,
        string? verificationNote = null)
    {
        // PlanRef is included because MapDetailAsync reads PlanRef.Code and GetEffectiveLimits is
        // called on the entity.
        var school = await _db.Schools.Include(s => s.PlanRef).FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null)
            return Result<PlatformSchoolDetailDto>.Failure("School not found.");

        // Computed before the assignment; an unchanged flag is still saved but skips the epoch
        // bump and the notification.
        var changed = school.IsActive != isActive;
        school.IsActive = isActive;
        await _db.SaveChangesAsync(cancellationToken);

        if (changed)
        {
            // Bumping the school's epoch makes the change apply to signed-in
            // users straight away.
            await _epochs.BumpSchoolAsync(school.Id);

            // A verification note switches the event type to school.banned, whether activating or
            // suspending, and is appended to the body; suspending with note "ok" gives "<name> was
            // suspended. Verification: ok". UnbanAsync passes no note, so it raises
            // school.updated.
            var note = verificationNote is null ? "" : $" Verification: {verificationNote}";
            await _notifier.NotifyAsync(
                verificationNote is null ? "school.updated" : "school.banned",
                $"{school.Name}: {(isActive ? "activated" : "suspended")}",
                $"{school.Name} was {(isActive ? "activated" : "suspended")}." + note,
                school.Id,
                cancellationToken: cancellationToken);
        }

        return Result<PlatformSchoolDetailDto>.Success(await MapDetailAsync(school, cancellationToken));
    }

    public async Task<Result<PlatformSchoolDetailDto>> UpdateSubscriptionAsync(Guid schoolId, UpdateSchoolSubscriptionRequest request, CancellationToken cancellationToken = default)
    {
        var school = await _db.Schools.Include(s => s.PlanRef).FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null)
            return Result<PlatformSchoolDetailDto>.Failure("School not found.");

        // All four subscription fields are replaced together; unlike SetActiveAsync, this method
        // saves, bumps the epoch and notifies even when nothing actually changed.
        school.SubscriptionStatus = request.SubscriptionStatus;
        school.SubscriptionEndsAt = request.SubscriptionEndsAt;
        school.ManageSubscriptionManually = request.ManageSubscriptionManually;
        school.SubscriptionPriceOverrideMajor = request.SubscriptionPriceOverrideMajor;
        await _db.SaveChangesAsync(cancellationToken);

        // A manual status / expiry / verification flag change should take
        // effect immediately rather than waiting out a cached read.
        await _epochs.BumpSchoolAsync(school.Id);

        // With no end date and manual billing on, the body reads "Subscription set to <status>, no
        // expiry, billed manually."; a set end date is formatted as dd MMM yyyy instead of "no
        // expiry".
        await _notifier.NotifyAsync(
            "school.updated",
            $"{school.Name}: subscription updated",
            $"Subscription set to {request.SubscriptionStatus}, {(request.SubscriptionEndsAt is { } at ? at.ToString("dd MMM yyyy") : "no expiry")}" +
            $"{(request.ManageSubscriptionManually ? ", billed manually" : "")}.",
            school.Id,
            cancellationToken: cancellationToken);

        return Result<PlatformSchoolDetailDto>.Success(await MapDetailAsync(school, cancellationToken));
    }

    public async Task<Result<PlatformSchoolDetailDto>> SetDomainAsync(Guid schoolId, SetSchoolDomainRequest request, CancellationToken cancellationToken = default)
    {
        var school = await _db.Schools.Include(s => s.PlanRef).FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null)
            return Result<PlatformSchoolDetailDto>.Failure("School not found.");

        // The school's effective limits must allow custom domains; this is checked before the
        // input is parsed.
        if (!school.GetEffectiveLimits().CustomDomainEnabled)
            return Result<PlatformSchoolDetailDto>.Failure("Custom domains are not enabled for this school's plan.");

        // Normalised to trimmed lower case, so "  Portal.Example.com " is stored as
        // "portal.example.com"; only empty input and text containing a scheme separator are
        // rejected here.
        var domain = request.Domain.Trim().ToLowerInvariant();
        if (domain.Length == 0 || domain.Contains("://"))
            return Result<PlatformSchoolDetailDto>.Failure("Enter a bare domain, e.g. portal.example.com.");

        school.Domain = domain;
        await _db.SaveChangesAsync(cancellationToken);
        // Called after the save, so any reload of the registry reads the new Domain.
        _customDomains.Invalidate();

        return Result<PlatformSchoolDetailDto>.Success(await MapDetailAsync(school, cancellationToken));
    }

    public async Task<Result<PlatformSchoolDetailDto>> RemoveDomainAsync(Guid schoolId, CancellationToken cancellationToken = default)
    {
        var school = await _db.Schools.Include(s => s.PlanRef).FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null)
            return Result<PlatformSchoolDetailDto>.Failure("School not found.");

        // No plan check here, so a domain can be removed even when the plan no longer allows one;
        // clearing an already null Domain still saves and invalidates.
        school.Domain = null;
        await _db.SaveChangesAsync(cancellationToken);
        _customDomains.Invalidate();

        return Result<PlatformSchoolDetailDto>.Success(await MapDetailAsync(school, cancellationToken));
    }

    public async Task<Result<PlatformSchoolDetailDto>> SetParentDomainAsync(Guid schoolId, SetSchoolParentDomainRequest request, CancellationToken cancellationToken = default)
    {
        var school = await _db.Schools.Include(s => s.PlanRef).FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null)
            return Result<PlatformSchoolDetailDto>.Failure("School not found.");

        // A parent domain needs both custom domains and the parent portal enabled; the
        // custom-domain check runs first, so a school lacking both gets the custom-domain message.
        var limits = school.GetEffectiveLimits();
        if (!limits.CustomDomainEnabled)
            return Result<PlatformSchoolDetailDto>.Failure("Custom domains are not enabled for this school's plan.");
        if (!limits.ParentPortalEnabled)
            return Result<PlatformSchoolDetailDto>.Failure("The parent portal is not enabled for this school's plan.");

        var domain = request.Domain.Trim().ToLowerInvariant();
        if (domain.Length == 0 || domain.Contains("://"))
            return Result<PlatformSchoolDetailDto>.Failure("Enter a bare domain, e.g. family.example.com.");

        school.ParentDomain = domain;
        await _db.SaveChangesAsync(cancellationToken);
        _customDomains.Invalidate();

        return Result<PlatformSchoolDetailDto>.Success(await MapDetailAsync(school, cancellationToken));
    }

    public async Task<Result<PlatformSchoolDetailDto>> RemoveParentDomainAsync(Guid schoolId, CancellationToken cancellationToken = default)
    {
        var school = await _db.Schools.Include(s => s.PlanRef).FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null)
            return Result<PlatformSchoolDetailDto>.Failure("School not found.");

        // Like RemoveDomainAsync, this skips the plan checks, so a parent domain can always be
        // cleared.
        school.ParentDomain = null;
        await _db.SaveChangesAsync(cancellationToken);
        _customDomains.Invalidate();

        return Result<PlatformSchoolDetailDto>.Success(await MapDetailAsync(school, cancellationToken));
    }

    /// <summary>
    /// Approves a school for permanent data deletion. The latest pending deletion
    /// request is approved, or a new platform-initiated one is created when the
    /// school never asked for deletion. The school is suspended at once; the
    /// actual purge happens in the nightly maintenance window.
    /// </summary>
    public async Task<Result<SchoolDeletionRequestAdminDto>> ApprovePurgeAsync(
        Guid schoolId,
        Guid adminId,
        CancellationToken cancellationToken = default,
        string? verificationNote = null)
    {
        // Loaded without PlanRef because only Name and IsActive are used here.
        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null)
            return Result<SchoolDeletionRequestAdminDto>.Failure("School not found.");

        // If several pending requests exist, only the newest is approved; older pending ones are
        // left untouched.
        var deletion = await _db.SchoolDeletionRequests
            .Where(d => d.SchoolId == schoolId && d.Status == DeletionRequestStatus.Pending)
            .OrderByDescending(d => d.CreatedAt)
            .FirstOrDefaultAsync(cancellationToken);

        if (deletion is null)
        {
            // The school never requested deletion itself — this platform owner
            // is initiating it. Create a request record due immediately so the
            // purge job (not this action) is what actually removes its data.
            deletion = new SchoolDeletionRequest
            {
                SchoolId = schoolId,
                Origin = DeletionRequestOrigin.PlatformDirect,
                RequestedByAdminId = adminId,
                ScheduledDeletionAt = DateTimeOffset.UtcNow,
            };
            // Added to the context here, so the new request and the school change below are saved
            // by the single SaveChangesAsync.
            _db.SchoolDeletionRequests.Add(deletion);
        }

        // Approval is recorded by these two fields and the Status is not changed here;
        // ApprovedForPurgeAt being set is what stops CancelDeletionRequestAsync from matching this
        // request.
        deletion.ApprovedForPurgeByAdminId = adminId;
        deletion.ApprovedForPurgeAt = DateTimeOffset.UtcNow;

        // Suspend the school straight away — no further tenant access while it
        // waits for the purge.
        school.IsActive = false;

        // Saved before the epoch bump and notification, so neither reports a change that failed to
        // persist.
        await _db.SaveChangesAsync(cancellationToken);
        await _epochs.BumpSchoolAsync(school.Id);

        await _notifier.NotifyAsync(
            "school.deletion_approved",
            $"{school.Name}: approved for deletion",
            $"{school.Name} was approved for permanent data deletion by a platform Owner. " +
            $"It will be purged during the next nightly maintenance window." +
            (verificationNote is null ? "" : $" Verification: {verificationNote}"),
            school.Id,
            cancellationToken: cancellationToken);

        // Returned with the school's Name as already loaded, without a second query.
        return Result<SchoolDeletionRequestAdminDto>.Success(MapDeletionRequest(deletion, school.Name));
    }

    /// <summary>
    /// Reactivates a suspended school.
    /// </summary>
    public Task<Result<PlatformSchoolDetailDto>> UnbanAsync(Guid schoolId, CancellationToken cancellationToken = default)
        => SetActiveAsync(schoolId, true, cancellationToken);

    public async Task<Result<SchoolDeletionRequestAdminDto>> CancelDeletionRequestAsync(Guid schoolId, Guid adminId, CancellationToken cancellationToken = default)
    {
        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null)
            return Result<SchoolDeletionRequestAdminDto>.Failure("School not found.");

        // Only the newest request that is pending and not yet approved for purge matches; an
        // approved request is not matched, and the call fails with the message below.
        var deletion = await _db.SchoolDeletionRequests
            .Where(d => d.SchoolId == schoolId
                && d.Status == DeletionRequestStatus.Pending
                && d.ApprovedForPurgeAt == null)
            .OrderByDescending(d => d.CreatedAt)
            .FirstOrDefaultAsync(cancellationToken);

        if (deletion is null)
            return Result<SchoolDeletionRequestAdminDto>.Failure("There's no cancellable deletion request for this school.");

        // The cancelled request and the reactivated school are saved together; IsActive is set to
        // true even if the school was already active.
        deletion.Status = DeletionRequestStatus.Cancelled;
        deletion.CancelledAt = DateTimeOffset.UtcNow;
        deletion.CancelledByAdminId = adminId;
        school.IsActive = true;

        // Saved before invoicing and emailing. An end date that passed yesterday, or no end date
        // at all, triggers IssueIfNeededAsync, while one next month does not.
        await _db.SaveChangesAsync(cancellationToken);

        // Issue a renewal invoice unless the subscription still runs into the future.
        if (school.SubscriptionEndsAt is not { } endsAt || endsAt <= DateTimeOffset.UtcNow)
            await _renewalInvoices.IssueIfNeededAsync(schoolId, cancellationToken);

        // Tell the school their deletion was cancelled.
        var ownerEmails = await _db.SchoolUsers
            .AsNoTracking()
            .Where(u => u.SchoolId == schoolId && u.Role == SchoolUserRole.SchoolAdmin)
            .ToListAsync(cancellationToken);
        // One body is rendered once and reused for every SchoolAdmin user; a school with no such
        // users sends no email.
        var bodyHtml = SchoolEmails.SchoolDeletionCancelledHtml(school.Name);
        // Emails go out one at a time after the save; if a send throws, the cancellation and
        // reactivation are already stored and the platform notification below is not raised.
        foreach (var owner in ownerEmails)
            await _email.SendAsync(owner.Email, owner.Name, $"Deletion cancelled for {school.Name}", bodyHtml, cancellationToken);

        await _notifier.NotifyAsync(
            "school.deletion_cancelled",
            $"{school.Name}: deletion cancelled by platform",
            $"{school.Name}'s pending deletion request was cancelled by a platform Owner and the school reactivated.",
            school.Id,
            cancellationToken: cancellationToken);

        return Result<SchoolDeletionRequestAdminDto>.Success(MapDeletionRequest(deletion, school.Name));
    }

    public async Task<PagedResult<SchoolDeletionRequestAdminDto>> GetDeletionRequestsAsync(
        int page = 1,
        int pageSize = 20,
        CancellationToken cancellationToken = default)
    {
        page = Math.Max(1, page);
        pageSize = Math.Clamp(pageSize, 1, 100);

        // TotalCount counts deletion requests of every status, since this list applies no filter.
        var totalCount = await _db.SchoolDeletionRequests.CountAsync(cancellationToken);

        var requests = await _db.SchoolDeletionRequests
            .OrderByDescending(d => d.CreatedAt)
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .ToListAsync(cancellationToken);

        // Several requests for the same school collapse to one id before the name lookup.
        var schoolIds = requests.Select(d => d.SchoolId).Distinct().ToList();
        var schoolNames = await _db.Schools
            .Where(s => schoolIds.Contains(s.Id))
            .Select(s => new { s.Id, s.Name })
            .ToDictionaryAsync(s => s.Id, s => s.Name, cancellationToken);

        // A request whose school row no longer exists is labelled "(deleted school)".
        var items = requests
            .Select(d => MapDeletionRequest(d, schoolNames.GetValueOrDefault(d.SchoolId, "(deleted school)")))
            .ToList();

        return new PagedResult<SchoolDeletionRequestAdminDto>
        {
            Items = items,
            TotalCount = totalCount,
            Page = page,
            PageSize = pageSize,
        };
    }

    public async Task<SchoolDeletionRequestAdminDto?> GetCurrentDeletionRequestAsync(Guid schoolId, CancellationToken cancellationToken = default)
    {
        // Newest request of any status, including cancelled, failed or purged ones; null when the
        // school never had a request.
        var deletion = await _db.SchoolDeletionRequests
            .Where(d => d.SchoolId == schoolId)
            .OrderByDescending(d => d.CreatedAt)
            .FirstOrDefaultAsync(cancellationToken);

        if (deletion is null)
            return null;

        var school = await _db.Schools
            .AsNoTracking()
            .FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);

        // Falls back to "(deleted school)" when the school row is gone but its requests remain.
        return MapDeletionRequest(deletion, school?.Name ?? "(deleted school)");
    }

    /// <summary>
    /// Pure mapping with no database access; the caller supplies the display name, so list and
    /// single-item paths share it.
    /// </summary>
    private static SchoolDeletionRequestAdminDto MapDeletionRequest(SchoolDeletionRequest d, string schoolName) => new()
    {
        Id = d.Id,
        SchoolId = d.SchoolId,
        SchoolName = schoolName,
        Origin = d.Origin,
        ScheduledDeletionAt = d.ScheduledDeletionAt,
        Status = d.Status,
        CancelledAt = d.CancelledAt,
        ApprovedForPurgeAt = d.ApprovedForPurgeAt,
        PurgedAt = d.PurgedAt,
        CreatedAt = d.CreatedAt,
        FailureReason = d.FailureReason,
        HardDeleteRequestedAt = d.HardDeleteRequestedAt,
    };

    /// <summary>
    /// Re-queues a school whose deletion purge failed partway through, so the
    /// nightly window picks it up again on its next run. Only a Failed request
    /// is retryable — anything else has nothing to retry.
    /// </summary>
    public async Task<Result<SchoolDeletionRequestAdminDto>> RetryPurgeAsync(Guid schoolId, CancellationToken cancellationToken = default)
    {
        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null)
            return Result<SchoolDeletionRequestAdminDto>.Failure("School not found.");

        // Only the newest request that is both Failed and approved matches; a failed request
        // without an approval cannot be retried here.
        var deletion = await _db.SchoolDeletionRequests
            .Where(d => d.SchoolId == schoolId
                && d.Status == DeletionRequestStatus.Failed
                && d.ApprovedForPurgeAt != null)
            .OrderByDescending(d => d.CreatedAt)
            .FirstOrDefaultAsync(cancellationToken);

        if (deletion is null)
            return Result<SchoolDeletionRequestAdminDto>.Failure("There's no failed purge to retry for this school.");

        // Back to Pending with a cleared FailureReason, while ApprovedForPurgeAt stays set, so
        // CancelDeletionRequestAsync still cannot cancel it.
        deletion.Status = DeletionRequestStatus.Pending;
        deletion.FailureReason = null;

        await _db.SaveChangesAsync(cancellationToken);

        // No epoch bump or notification is raised; only the request is re-queued and the school
        // row is not modified.
        return Result<SchoolDeletionRequestAdminDto>.Success(MapDeletionRequest(deletion, school.Name));
    }

    /// <summary>
    /// Queues an already purged school for permanent removal of its remaining
    /// records. Refuses to touch a school whose latest deletion request hasn't
    /// been purged yet, so hard-deleting never skips the purge step.
    /// </summary>
    public async Task<Result> RequestHardDeleteAsync(
        Guid schoolId,
        Guid adminId,
        CancellationToken cancellationToken = default,
        string? verificationNote = null)
    {
        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null)
            return Result.Failure("School not found.");

        // Only the newest request is checked: an older purged request does not qualify when a
        // newer request in another status exists.
        var deletion = await _db.SchoolDeletionRequests
            .Where(d => d.SchoolId == schoolId)
            .OrderByDescending(d => d.CreatedAt)
            .FirstOrDefaultAsync(cancellationToken);

        // A missing request and an unpurged one share the same failure message.
        if (deletion is null || deletion.Status != DeletionRequestStatus.Purged)
            return Result.Failure("This school must be purged before it can be permanently deleted.");

        // Keeps a second call from overwriting the first requester and timestamp.
        if (deletion.HardDeleteRequestedAt is not null)
            return Result.Failure("This school is already queued for permanent deletion.");

        deletion.HardDeleteRequestedByAdminId = adminId;
        deletion.HardDeleteRequestedAt = DateTimeOffset.UtcNow;

        // Saved before notifying, so the notification only follows a stored request.
        await _db.SaveChangesAsync(cancellationToken);

        await _notifier.NotifyAsync(
            "school.hard_delete_requested",
            $"{school.Name}: queued for permanent deletion",
            $"{school.Name} was queued for permanent deletion by a platform Owner. Its remaining records will be removed shortly." +
            (verificationNote is null ? "" : $" Verification: {verificationNote}"),
            school.Id,
            cancellationToken: cancellationToken);

        return Result.Success();
    }

    /// <summary>
    /// Runs three extra queries (active students, active staff, purged check) on every call, so
    /// each successful update pays for them after its save.
    /// </summary>
    private async Task<PlatformSchoolDetailDto> MapDetailAsync(School school, CancellationToken cancellationToken)
    {
        var limits = school.GetEffectiveLimits();

        var activeStudentCount = await _db.Students
            .CountAsync(s => s.SchoolId == school.Id && s.Status == RalleTo.Domain.Enums.StudentStatus.Active, cancellationToken);

        var staffCount = await _db.Staff
            .CountAsync(s => s.SchoolId == school.Id && s.Status == StaffStatus.Active, cancellationToken);

        // True if any request for the school was ever purged, not just the latest;
        // RequestHardDeleteAsync looks only at the latest request instead.
        var isPurged = await _db.SchoolDeletionRequests
            .AnyAsync(d => d.SchoolId == school.Id && d.Status == DeletionRequestStatus.Purged, cancellationToken);

        return new PlatformSchoolDetailDto
        {
            Id = school.Id,
            Name = school.Name,
            Slug = school.Slug,
            IsActive = school.IsActive,
            IsPurged = isPurged,
            PlanId = school.PlanId,
            PlanCode = school.PlanRef?.Code ?? string.Empty,
            SubscriptionStatus = school.SubscriptionStatus,
            SubscriptionEndsAt = school.SubscriptionEndsAt,
            Email = school.Email,
            Phone = school.Phone,
            NotificationEmail = school.NotificationEmail,
            NotificationPhone = school.NotificationPhone,
            AdminEmail = school.AdminEmail,
            AdminPhone = school.AdminPhone,
            ActiveStudentCount = activeStudentCount,
            StaffCount = staffCount,
            MaxActiveStudents = limits.MaxActiveStudents,
            MaxStaff = limits.MaxStaff,
            RecordRetentionYears = limits.RecordRetentionYears,
            FeeManagementEnabled = limits.FeeManagementEnabled,
            ParentPortalEnabled = limits.ParentPortalEnabled,
            MaxActiveStudentsOverride = school.MaxActiveStudentsOverride,
            MaxStaffOverride = school.MaxStaffOverride,
            RecordRetentionYearsOverride = school.RecordRetentionYearsOverride,
            FeeManagementEnabledOverride = school.FeeManagementEnabledOverride,
            ParentPortalEnabledOverride = school.ParentPortalEnabledOverride,
            CustomDomainEnabled = limits.CustomDomainEnabled,
            CustomDomainEnabledOverride = school.CustomDomainEnabledOverride,
            PayrollEnabled = limits.PayrollEnabled,
            PayrollEnabledOverride = school.PayrollEnabledOverride,
            ExpenseTrackingEnabled = limits.ExpenseTrackingEnabled,
            ExpenseTrackingEnabledOverride = school.ExpenseTrackingEnabledOverride,
            InventoryManagementEnabled = limits.InventoryManagementEnabled,
            InventoryManagementEnabledOverride = school.InventoryManagementEnabledOverride,
            AiDraftingEnabled = limits.AiDraftingEnabled,
            AiDraftingEnabledOverride = school.AiDraftingEnabledOverride,
            WhatsAppNotificationsEnabled = limits.WhatsAppNotificationsEnabled,
            AssessEnabled = limits.AssessEnabled,
            WhatsAppNotificationsEnabledOverride = school.WhatsAppNotificationsEnabledOverride,
            AssessEnabledOverride = school.AssessEnabledOverride,
            Domain = school.Domain,
            ParentDomain = school.ParentDomain,
            ManageSubscriptionManually = school.ManageSubscriptionManually,
            SubscriptionPriceOverrideMajor = school.SubscriptionPriceOverrideMajor,
        };
    }
}
