namespace RalleTo.Domain.Entities;

/// <summary>
/// Login identity for the assessment workspace, separate from the school user tables.
/// </summary>
public class AssessAccount : BaseEntity
{

    /// <summary>Stored lowercased — login lookup is case-insensitive by construction.</summary>
    public required string Email { get; set; }

    /// <summary>
    /// Only the hash is kept; the plain password is never stored on this row.
    /// </summary>
    public required string PasswordHash { get; set; }
    /// <summary>
    /// When true, the next login has to set a new password before going on.
    /// </summary>
    public bool PasswordChangeRequired { get; set; }

    /// <summary>True while the account may still log in with just its short public
    /// login code (how idSIS imports mint the login Renvovex gives out). Policy
    /// disables it once a real email is set; IT/Root can turn it back on to
    /// reset a lost login to the original code.</summary>
    public bool CodeLoginEnabled { get; set; }
}
