using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Constants;

/// <summary>Permission keys for the assessment-authoring tool — its own flat tree.</summary>
public static class AssessPermissions
{
    public const string View = "assess.view";
    public const string Author = "assess.author";
    public const string Grade = "assess.grade";
    public const string Manage = "assess.manage";

    /// <summary>
    /// Membership here decides which keys ResolveFlat keeps, so a new assess key must be added to
    /// this list.
    /// </summary>
    public static readonly string[] All = [View, Author, Grade, Manage];

    /// <summary>
    /// The default bundle for a user without a school-user link whose stored role isn't admin-level —
    /// view + author + grade.
    /// </summary>
    private static readonly string[] StaffDefaults = [View, Author, Grade];

    public static bool IsAssessPermission(string permission) => All.Contains(permission);

    /// <summary>
    /// Resolves a user's effective assess access alongside their individual permission keys.
    /// </summary>
    public static AssessAccess Resolve(
        bool userActive,
        AssessOrgRole storedRole,
        Guid? schoolUserId,
        bool? schoolUserActive,
        SchoolUserRole? schoolRole,
        string[] schoolPermissions) =>
        ResolveCore(userActive, storedRole, schoolUserId, schoolUserActive, schoolRole, schoolPermissions);

    /// <summary>
    /// With no school-user link, the stored role decides: admin-level roles get every assess key,
    /// anyone else gets view, author and grade, and Active mirrors the user's own flag.
    /// </summary>
    private static AssessAccess ResolveCore(
        bool userActive,
        AssessOrgRole storedRole,
        Guid? schoolUserId,
        bool? schoolUserActive,
        SchoolUserRole? schoolRole,
        string[] schoolPermissions) =>
        !schoolUserId.HasValue
            ? new AssessAccess(
                userActive,
                storedRole,
                storedRole.IsAdminLevel() ? All : StaffDefaults)
            : !userActive || !schoolUserActive.GetValueOrDefault()
                ? new AssessAccess(false, AssessOrgRole.Staff, [])
                : schoolRole == SchoolUserRole.SchoolAdmin
                    ? new AssessAccess(
                        true,
                        storedRole == AssessOrgRole.Owner ? AssessOrgRole.Owner : AssessOrgRole.Admin,
                        All)
                    : ResolveFlat(schoolPermissions ?? []);

    private static AssessAccess ResolveFlat(string[] schoolPermissions)
    {
        // Non-assess keys are dropped and duplicates removed, so ["assess.grade", "assess.grade",
        // "students.view"] becomes ["assess.grade"].
        var permissions = schoolPermissions.Where(IsAssessPermission).Distinct().ToList();
        if (permissions.Count == 0)
            // Deliberately blank — not StaffDefaults: no assess keys granted means no access.
            return new AssessAccess(false, AssessOrgRole.Staff, []);

        // Any granted assess key implies view, so ["assess.grade"] becomes ["assess.grade",
        // "assess.view"].
        if (!permissions.Contains(View))
            permissions.Add(View);
        // Only assess.manage lifts the role to Admin; author and grade alone stay Staff.
        var role = permissions.Contains(Manage) ? AssessOrgRole.Admin : AssessOrgRole.Staff;
        return new AssessAccess(true, role, [.. permissions]);
    }
}

/// <summary>Resolved assess access for one user — effective membership role plus individual permission keys.</summary>
public readonly record struct AssessAccess(bool Active, AssessOrgRole Role, string[] Permissions);
