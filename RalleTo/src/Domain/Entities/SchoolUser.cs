using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

/// <summary>
/// Login account for a school. Owners bypass Permissions; Members are limited to the listed keys.
/// </summary>
public class SchoolUser : BaseEntity
{
    public required Guid SchoolId { get; set; }
    public required string Email { get; set; }
    public required string PasswordHash { get; set; }
    public required string Name { get; set; }
    public string? PhoneNumber { get; set; }
    public SchoolUserRole Role { get; set; } = SchoolUserRole.Member;
    /// <summary>
    /// Defaults to false, so a new account stays inactive until something sets it.
    /// </summary>
    public bool IsActive { get; set; }

    /// <summary>Individual permission keys for Member-role users. Owners have unrestricted access.</summary>
    public string[] Permissions { get; set; } = [];

    // Stamped whenever a Member's Permissions are changed. The school admin's
    // logged-in tab polls this value and re-fetches /me when it moves so a
    // permission revocation or grant takes effect on already-open tabs without
    // the admin having to re-login. Null on legacy users until their next
    // permission save.
    public DateTimeOffset? PermissionsUpdatedAt { get; set; }

    // Set when a platform admin manually invites a school admin without their own
    // password knowledge. The normal /me and /change-password endpoints block until
    // the user has set their own password via POST /api/v1/auth/set-initial-password.
    public bool PasswordChangeRequired { get; set; }

    // Tracks whether the school admin has confirmed the platform-provided temporary
    // password out-of-band.
    public InvitationStatus InvitationStatus { get; set; }

    // Last time the user fired the recordSeen endpoint (page focus or query
    // refetch). Dashboard treats sessions as active when this is recent.
    public DateTimeOffset? LastSeenActivityAt { get; set; }

    // Onboarding tours the user has already seen, recorded as tour ids.
    public string[] OnboardingToursSeen { get; set; } = [];

    /// <summary>
    /// Optional link to the staff record of the person behind this login.
    /// </summary>
    public Guid? StaffId { get; set; }
    public Staff? Staff { get; set; }
}
