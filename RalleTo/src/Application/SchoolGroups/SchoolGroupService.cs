/*
 * Manages school groups: a searchable, paged group list, a detail view with member schools and
 * owner accounts, create and update of group contact data, linking and unlinking schools, and
 * creating and deactivating group owner logins. Membership lives only in each school's nullable
 * SchoolGroupId, so member counts are always computed from the Schools set rather than stored on
 * the group. Each write method loads tracked entities, changes them, then persists with one
 * SaveChangesAsync call, while read paths use AsNoTracking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.SchoolGroups;

public class SchoolGroupService : ISchoolGroupService
{
    private readonly IApplicationDbContext _db;
    private readonly IPasswordHasher<GroupOwner> _passwordHasher;

    public SchoolGroupService(IApplicationDbContext db, IPasswordHasher<GroupOwner> passwordHasher)
    {
        _db = db;
        _passwordHasher = passwordHasher;
    }

    public async Task<PagedResult<SchoolGroupDto>> GetAllAsync(
        SchoolGroupQuery query, CancellationToken cancellationToken = default)
    {
        // Out-of-range paging is corrected instead of rejected: Page 0 becomes 1 and PageSize 500
        // becomes 100, so page 3 with size 20 skips 40 rows and takes 20.
        var page = Math.Max(1, query.Page);
        var pageSize = Math.Clamp(query.PageSize, 1, 100);

        IQueryable<SchoolGroup> q = _db.SchoolGroups.AsNoTracking();

        if (!string.IsNullOrWhiteSpace(query.Search))
        {
            // Search is case-insensitive across group name, owner name and owner email; the third
            // ILike argument makes backslash the escape character for the built pattern.
            var pattern = SearchPattern.Contains(query.Search);
            q = q.Where(g =>
                EF.Functions.ILike(g.Name, pattern, "\\") ||
                EF.Functions.ILike(g.OwnerName, pattern, "\\") ||
                EF.Functions.ILike(g.OwnerEmail, pattern, "\\"));
        }

        // Counted before Skip/Take so TotalCount covers every matching group, not just the
        // returned page.
        var totalCount = await q.CountAsync(cancellationToken);
        // Paging runs over the name-ordered result, so a given page number maps to a slice of
        // groups sorted alphabetically.
        var groups = await q
            .OrderBy(g => g.Name)
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .ToListAsync(cancellationToken);

        // Fetch all member school counts in a single query
        var groupIds = groups.Select(g => g.Id).ToList();
        // Counts only the groups on this page, in one grouped query; a group with no schools has
        // no dictionary entry, and GetValueOrDefault turns that into 0.
        var memberCounts = await _db.Schools
            .Where(s => s.SchoolGroupId != null && groupIds.Contains(s.SchoolGroupId.Value))
            .GroupBy(s => s.SchoolGroupId!.Value)
            .Select(x => new { GroupId = x.Key, Count = x.Count() })
            .ToDictionaryAsync(x => x.GroupId, x => x.Count, cancellationToken);

        return new PagedResult<SchoolGroupDto>
        {
            Items = groups.Select(g => Map(g, memberCounts.GetValueOrDefault(g.Id))).ToList(),
            Page = page,
            PageSize = pageSize,
            TotalCount = totalCount,
        };
    }

    public async Task<Result<SchoolGroupDetailDto>> GetByIdAsync(
        Guid groupId, CancellationToken cancellationToken = default)
    {
        // A missing group short-circuits with a failure before the schools and owners queries run.
        var group = await _db.SchoolGroups.AsNoTracking()
            .FirstOrDefaultAsync(g => g.Id == groupId, cancellationToken);

        if (group is null)
            return Result<SchoolGroupDetailDto>.Failure("Group not found.");

        var memberSchools = await _db.Schools.AsNoTracking()
            .Where(s => s.SchoolGroupId == groupId)
            .OrderBy(s => s.Name)
            .Select(s => new GroupMemberSchoolDto
            {
                Id   = s.Id,
                Name = s.Name,
                Slug = s.Slug,
            })
            .ToListAsync(cancellationToken);

        var owners = await _db.GroupOwners.AsNoTracking()
            .Where(o => o.SchoolGroupId == groupId)
            .OrderBy(o => o.Name)
            .Select(o => new GroupOwnerDto
            {
                Id        = o.Id,
                Email     = o.Email,
                Name      = o.Name,
                IsActive  = o.IsActive,
                CreatedAt = o.CreatedAt,
            })
            .ToListAsync(cancellationToken);

        // MemberSchoolCount comes from the loaded member list, so it always matches the
        // MemberSchools returned alongside it.
        return Result<SchoolGroupDetailDto>.Success(new SchoolGroupDetailDto
        {
            Id               = group.Id,
            Name             = group.Name,
            OwnerName        = group.OwnerName,
            OwnerEmail       = group.OwnerEmail,
            OwnerPhone       = group.OwnerPhone,
            MemberSchoolCount = memberSchools.Count,
            CreatedAt        = group.CreatedAt,
            MemberSchools    = memberSchools,
            Owners           = owners,
        });
    }

    public async Task<Result<SchoolGroupDto>> CreateAsync(
        CreateSchoolGroupRequest request, string actor, CancellationToken cancellationToken = default)
    {
        // Text fields are trimmed, and a blank or whitespace-only phone is stored as null rather
        // than an empty string.
        var group = new SchoolGroup
        {
            Name = request.Name.Trim(),
            OwnerName = request.OwnerName.Trim(),
            OwnerEmail = request.OwnerEmail.Trim(),
            OwnerPhone = string.IsNullOrWhiteSpace(request.OwnerPhone) ? null : request.OwnerPhone.Trim(),
        };

        _db.SchoolGroups.Add(group);
        await _db.SaveChangesAsync(cancellationToken);

        // A freshly created group cannot have linked schools yet, so the member count is passed as
        // 0 without querying.
        return Result<SchoolGroupDto>.Success(Map(group, 0));
    }

    public async Task<Result<SchoolGroupDto>> UpdateAsync(
        Guid groupId, UpdateSchoolGroupRequest request, string actor, CancellationToken cancellationToken = default)
    {
        // Loaded with tracking so the property changes below are written by SaveChangesAsync.
        var group = await _db.SchoolGroups.FirstOrDefaultAsync(g => g.Id == groupId, cancellationToken);
        if (group is null)
            return Result<SchoolGroupDto>.Failure("Group not found.");

        group.Name = request.Name.Trim();
        group.OwnerName = request.OwnerName.Trim();
        group.OwnerEmail = request.OwnerEmail.Trim();
        group.OwnerPhone = string.IsNullOrWhiteSpace(request.OwnerPhone) ? null : request.OwnerPhone.Trim();
        // Unlike creation, update stamps UpdatedAt explicitly.
        group.UpdatedAt = DateTimeOffset.UtcNow;

        await _db.SaveChangesAsync(cancellationToken);

        // Counted after saving; the update never touches membership, so this reflects current
        // linked schools.
        var count = await _db.Schools.CountAsync(s => s.SchoolGroupId == groupId, cancellationToken);
        return Result<SchoolGroupDto>.Success(Map(group, count));
    }

    public async Task<List<UnlinkedSchoolOption>> GetUnlinkedSchoolsAsync(
        string? search, CancellationToken cancellationToken = default)
    {
        // Only schools with no group are offered, matching the rule in LinkSchoolAsync that a
        // linked school cannot be linked again.
        IQueryable<School> q = _db.Schools.AsNoTracking()
            .Where(s => s.SchoolGroupId == null);

        if (!string.IsNullOrWhiteSpace(search))
        {
            var pattern = SearchPattern.Contains(search);
            q = q.Where(s => EF.Functions.ILike(s.Name, pattern, "\\"));
        }

        // Results are capped at the first 50 by name.
        return await q
            .OrderBy(s => s.Name)
            .Take(50)
            .Select(s => new UnlinkedSchoolOption
            {
                Id   = s.Id,
                Name = s.Name,
                Slug = s.Slug,
            })
            .ToListAsync(cancellationToken);
    }

    public async Task<Result> LinkSchoolAsync(
        Guid groupId, Guid schoolId, string actor, CancellationToken cancellationToken = default)
    {
        // Checked first so a bad group id is reported distinctly from a bad school id.
        var groupExists = await _db.SchoolGroups.AnyAsync(g => g.Id == groupId, cancellationToken);
        if (!groupExists)
            return Result.Failure("Group not found.");

        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null)
            return Result.Failure("School not found.");

        // A school is never moved between groups here; it must be unlinked from its current group
        // first.
        if (school.SchoolGroupId is not null)
            return Result.Failure("This school is already linked to a group.");

        school.SchoolGroupId = groupId;
        school.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);

        return Result.Success();
    }

    public async Task<Result> UnlinkSchoolAsync(
        Guid groupId, Guid schoolId, string actor, CancellationToken cancellationToken = default)
    {
        // Matching on both ids means a school that exists but belongs to another group is reported
        // as not found.
        var school = await _db.Schools
            .FirstOrDefaultAsync(s => s.Id == schoolId && s.SchoolGroupId == groupId, cancellationToken);

        if (school is null)
            return Result.Failure("School not found in this group.");

        school.SchoolGroupId = null;
        school.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);

        return Result.Success();
    }

    public async Task<Result<GroupOwnerDto>> CreateOwnerAsync(
        Guid groupId, CreateGroupOwnerRequest request, string actor, CancellationToken cancellationToken = default)
    {
        var groupExists = await _db.SchoolGroups.AnyAsync(g => g.Id == groupId, cancellationToken);
        if (!groupExists)
            return Result<GroupOwnerDto>.Failure("Group not found.");

        var normalizedEmail = request.Email.Trim().ToLowerInvariant();
        var emailTaken = await _db.GroupOwners.AnyAsync(o => o.Email == normalizedEmail, cancellationToken);
        if (emailTaken)
            return Result<GroupOwnerDto>.Failure("An account with this email already exists.");

        // The owner object is built before hashing because HashPassword receives the user
        // instance; the empty PasswordHash is replaced immediately below.
        var owner = new GroupOwner
        {
            SchoolGroupId = groupId,
            Email = normalizedEmail,
            Name = request.Name.Trim(),
            PasswordHash = string.Empty,
        };
        owner.PasswordHash = _passwordHasher.HashPassword(owner, request.Password);

        _db.GroupOwners.Add(owner);
        await _db.SaveChangesAsync(cancellationToken);

        // Returned from the saved entity, so Id, IsActive and CreatedAt carry whatever values the
        // entity holds after the insert.
        return Result<GroupOwnerDto>.Success(new GroupOwnerDto
        {
            Id        = owner.Id,
            Email     = owner.Email,
            Name      = owner.Name,
            IsActive  = owner.IsActive,
            CreatedAt = owner.CreatedAt,
        });
    }

    public async Task<Result> DeactivateOwnerAsync(
        Guid groupId, Guid ownerId, string actor, CancellationToken cancellationToken = default)
    {
        // Scoped by group as well as owner id, so an owner cannot be deactivated through a
        // different group's id.
        var owner = await _db.GroupOwners
            .FirstOrDefaultAsync(o => o.Id == ownerId && o.SchoolGroupId == groupId, cancellationToken);

        if (owner is null)
            return Result.Failure("Owner account not found.");

        // Deactivation keeps the row and only clears IsActive; calling it again on an inactive
        // owner still succeeds and refreshes UpdatedAt.
        owner.IsActive = false;
        owner.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);

        return Result.Success();
    }

    /// <summary>
    /// Shared by listing, create and update; the caller supplies the member count since the group
    /// entity does not carry it.
    /// </summary>
    private static SchoolGroupDto Map(SchoolGroup g, int memberCount) => new()
    {
        Id = g.Id,
        Name = g.Name,
        OwnerName = g.OwnerName,
        OwnerEmail = g.OwnerEmail,
        OwnerPhone = g.OwnerPhone,
        MemberSchoolCount = memberCount,
        CreatedAt = g.CreatedAt,
    };
}
