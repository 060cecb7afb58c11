using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

/// <summary>
/// A person granted access to an Assess organisation, possibly provisioned by the
/// school board before any Assess login exists. <see cref="AccountId"/> stays null until
/// they log in with a matching email.
/// </summary>
public class AssessOrgUser : BaseEntity
{
    /// <summary>
    /// One row per person per organisation.
    /// </summary>
    public Guid OrganizationId { get; set; }
    public AssessOrganization Organization { get; set; } = null!;

    /// <summary>
    /// Null until the person signs in with a matching email.
    /// </summary>
    public Guid? AccountId { get; set; }
    public AssessAccount? Account { get; set; }

    /// <summary>
    /// Set only when provisioned via the school board.
    /// </summary>
    public Guid? SchoolUserId { get; set; }             // AppUsers.Id if linked via board

    /// <summary>
    /// Matched against the signing-in account's email to fill AccountId.
    /// </summary>
    public required string Email { get; set; }          // login key
    public required string Name { get; set; }
    public string? Phone { get; set; }
    /// <summary>
    /// New members start as staff.
    /// </summary>
    public AssessOrgRole Role { get; set; } = AssessOrgRole.Staff;
    /// <summary>
    /// False keeps the row but withdraws access.
    /// </summary>
    public bool IsActive { get; set; } = true;
    /// <summary>
    /// Null until the first login.
    /// </summary>
    public DateTimeOffset? LastLoginAt { get; set; }
}
