/*
 * Plain records for login and school access: grouped permission labels, a login outcome, a
 * two-factor challenge, school choices with a selection token, and requests to select or switch
 * school. They hold no logic, and each non-nullable string or list starts empty rather than null.
 */
namespace RalleTo.Application.Accounts;

public record PermissionItemDto
{
    public string Key { get; init; } = string.Empty;
    public string Label { get; init; } = string.Empty;
}

public record PermissionGroupDto
{
    public string Group { get; init; } = string.Empty;
    public IReadOnlyList<PermissionItemDto> Permissions { get; init; } = [];
}

public record LoginResultDto
{
    public LoginOutcome Outcome { get; init; }
    public MeDto? Me { get; init; }
}

public record SchoolLoginChallengeDto
{
    /// <summary>
    /// Defaults to true, so a challenge built without setting this flag still reports that
    /// two-factor is required.
    /// </summary>
    public bool RequiresTwoFactor { get; init; } = true;
    public string ChallengeToken { get; init; } = string.Empty;
}

public record SchoolSelectionOptionDto
{
    public Guid SchoolId { get; init; }
    public string Name { get; init; } = string.Empty;
    public string? LogoUrl { get; init; }
    public string Slug { get; init; } = string.Empty;
}

public record SchoolSelectionRequiredDto
{
    /// <summary>
    /// Like RequiresTwoFactor, this defaults to true when left unset.
    /// </summary>
    public bool RequiresSchoolSelection { get; init; } = true;
    public string SelectionToken { get; init; } = string.Empty;
    public IReadOnlyList<SchoolSelectionOptionDto> Schools { get; init; } = [];
}

public record SelectSchoolRequest
{
    public string SelectionToken { get; init; } = string.Empty;
    public Guid SchoolId { get; init; }
}

public record SwitchSchoolRequest
{
    public Guid SchoolId { get; init; }
}
