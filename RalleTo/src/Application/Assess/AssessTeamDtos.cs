using FluentValidation;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;

namespace RalleTo.Application.Assess;

public class AssessTeamMemberDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string Email { get; init; } = string.Empty;
    public string? Phone { get; init; }
    public string Role { get; init; } = string.Empty;
    public bool IsActive { get; init; }
    /// <summary>
    /// Only the mapping code decides what counts as linked; this type just carries the flag.
    /// </summary>
    public bool SchoolLinked { get; init; }

    /// <summary>Invitation sent but not yet accepted - worth showing so the owner knows who has not got in.</summary>
    public bool InvitePending { get; init; }
    public DateTimeOffset? LastLoginAt { get; init; }

    /// <summary>
    /// The row has a walled-in Assess login. False for staff who only exist as scanner devices -
    /// the page renders those rows without the 2FA controls instead of pretending the toggle works.
    /// </summary>
    public bool TwoFactorManageable { get; init; }

    /// <summary>The member's own second step is on (authenticator app or on file).</summary>
    public bool TwoFactorEnabled { get; init; }

    /// <summary>
    /// The owner has made this member's second step mandatory - they can neither switch it off nor
    /// be opted out, and must set one up before they can use anything else.
    /// </summary>
    public bool TwoFactorRequired { get; init; }
}

public class AssessTeamListDto
{
    public IReadOnlyList<AssessTeamMemberDto> Members { get; init; } = Array.Empty<AssessTeamMemberDto>();
    public bool CanManage { get; init; }
    /// <summary>
    /// Null means the plan sets no staff limit.
    /// </summary>
    public int? MaxStaffUsers { get; init; }
}

public class InviteAssessStaffRequest
{
    public string Name { get; init; } = string.Empty;
    public string Email { get; init; } = string.Empty;
    public string? Phone { get; init; }
    /// <summary>Admin or Staff. Owner is not inviteable - one owner per org.</summary>
    public string Role { get; init; } = "Staff";
}

public class UpdateAssessStaffRequest
{
    public string Role { get; init; } = "Staff";
    public bool IsActive { get; init; } = true;
}

/// <summary>
/// Controls whether the second step is mandatory, not whether it is on. TwoFactorEnabled reports
/// whether the member has actually set one up.
/// </summary>
public class SetAssessTwoFactorRequiredRequest
{
    /// <summary>True to make the member's second step mandatory; false to leave it their choice.</summary>
    public bool Required { get; init; }
}

public class InviteAssessStaffRequestValidator : AbstractValidator<InviteAssessStaffRequest>
{
    public InviteAssessStaffRequestValidator()
    {
        // These limits should match the stored column sizes so a valid request is not rejected
        // when saved.
        RuleFor(x => x.Name).NotEmpty().MaximumLength(200);
        RuleFor(x => x.Email).NotEmpty().EmailAddress().MaximumLength(256);
        RuleFor(x => x.Phone).MaximumLength(30);
        // The match is exact and case-sensitive, so "admin" or "Owner" is rejected.
        RuleFor(x => x.Role).Must(r => r is "Admin" or "Staff").WithMessage("Role must be Admin or Staff.");
    }
}

public class UpdateAssessStaffRequestValidator : AbstractValidator<UpdateAssessStaffRequest>
{
    public UpdateAssessStaffRequestValidator()
    {
        // Only the role is checked; any IsActive value passes.
        RuleFor(x => x.Role).Must(r => r is "Admin" or "Staff").WithMessage("Role must be Admin or Staff.");
    }
}
