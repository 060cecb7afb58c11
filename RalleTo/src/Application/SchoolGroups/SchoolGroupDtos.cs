/*
 * Request and response shapes for managing school groups. They cover a paged, searchable list
 * query, list and detail views of a group with its owner contact and member schools, and requests
 * to create or edit a group, add an owner login and link a school. The detail view repeats every
 * list-view field and adds the member schools and owner accounts.
 */
namespace RalleTo.Application.SchoolGroups;

public record SchoolGroupQuery
{
    /// <summary>
    /// When the caller leaves these out, the defaults ask for page 1 at 20 rows; this record
    /// applies no bounds of its own.
    /// </summary>
    public int Page { get; init; } = 1;
    public int PageSize { get; init; } = 20;
    public string? Search { get; init; }
}

public record SchoolGroupDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string OwnerName { get; init; } = string.Empty;
    public string OwnerEmail { get; init; } = string.Empty;
    public string? OwnerPhone { get; init; }
    public int MemberSchoolCount { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
}

public record SchoolGroupDetailDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string OwnerName { get; init; } = string.Empty;
    public string OwnerEmail { get; init; } = string.Empty;
    public string? OwnerPhone { get; init; }
    /// <summary>
    /// MemberSchoolCount is a separate value from MemberSchools, and nothing in this record keeps
    /// the two equal.
    /// </summary>
    public int MemberSchoolCount { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
    /// <summary>
    /// Both lists default to empty, so a group with no members or owners serializes as empty arrays
    /// rather than null.
    /// </summary>
    public List<GroupMemberSchoolDto> MemberSchools { get; init; } = [];
    public List<GroupOwnerDto> Owners { get; init; } = [];
}

public record GroupMemberSchoolDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string Slug { get; init; } = string.Empty;
}

public record GroupOwnerDto
{
    public Guid Id { get; init; }
    public string Email { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    /// <summary>
    /// IsActive lets the owner list show accounts that exist but are switched off.
    /// </summary>
    public bool IsActive { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
}

/// <summary>
/// Holds only what is needed to choose a school for linking: its id, name and slug.
/// </summary>
public record UnlinkedSchoolOption
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string Slug { get; init; } = string.Empty;
}

public record CreateSchoolGroupRequest
{
    public string Name { get; init; } = string.Empty;
    public string OwnerName { get; init; } = string.Empty;
    public string OwnerEmail { get; init; } = string.Empty;
    public string? OwnerPhone { get; init; }
}

public record UpdateSchoolGroupRequest
{
    public string Name { get; init; } = string.Empty;
    public string OwnerName { get; init; } = string.Empty;
    public string OwnerEmail { get; init; } = string.Empty;
    public string? OwnerPhone { get; init; }
}

/// <summary>
/// Adds a login account to a group; the password arrives here as submitted.
/// </summary>
public record CreateGroupOwnerRequest
{
    public string Email { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public string Password { get; init; } = string.Empty;
}

public record LinkSchoolRequest
{
    /// <summary>
    /// Carries only the school id; the target group is not part of this record.
    /// </summary>
    public Guid SchoolId { get; init; }
}
