namespace RalleTo.Domain.Enums;

// Extension method for AssessOrgRole enum to add business logic and behavior methods
public static class AssessOrgRoleExtensions
{
    /// <summary>True when the role can administer the workspace.</summary>
    public static bool IsAdminLevel(this AssessOrgRole role) =>
        role is AssessOrgRole.Admin or AssessOrgRole.Owner;
}
