namespace RalleTo.Domain.Entities;

/// <summary>A "request a custom account" submission from the marketing site —
/// holds the applicant's contact details until the email code is verified, at
/// which point the workspace (and an issue for the admin queue) is made.</summary>
public class AssessApplication : BaseEntity
{
    /// <summary>
    /// Slug is the workspace address this applicant is asking to be given.
    /// </summary>
    public required string OrganisationName { get; set; }
    public required string Slug { get; set; }
    public required string ContactName { get; set; }
    public required string Email { get; set; }

    /// <summary>OTP delivery over WhatsApp is out of scope for this build — phone
    /// number capture only, OTP stays on email.</summary>
    public string Phone { get; set; } = "";
    public string Country { get; set; } = "GH";
    public string? PhoneCodeHash { get; set; }
    public string? Usage { get; set; }
    public string? Details { get; set; }
    /// <summary>
    /// A hash of the emailed code; the code itself is not kept.
    /// </summary>
    public required string CodeHash { get; set; }
    /// <summary>
    /// A code sent after this time must not verify the application.
    /// </summary>
    public DateTimeOffset ExpiresAt { get; set; }
    /// <summary>
    /// Counts wrong code entries, so a cap can end guessing on one application.
    /// </summary>
    public int FailedAttempts { get; set; }
    /// <summary>
    /// Null until the emailed code is confirmed.
    /// </summary>
    public DateTimeOffset? VerifiedAt { get; set; }
}
