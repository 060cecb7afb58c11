/*
 * Carries the role, permission strings and two-factor flag for inviting staff; left unset, it
 * gives Member, no permissions and no two-factor.
 */
using RalleTo.Application.Accounts;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Accounts;

public record InviteStaffAsUserRequest
{
    public SchoolUserRole Role { get; init; } = SchoolUserRole.Member;
    public string[] Permissions { get; init; } = Array.Empty<string>();
    public bool RequireTwoFactor { get; init; }
}
