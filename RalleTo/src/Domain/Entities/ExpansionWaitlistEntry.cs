/*
 * A sign-up on an expansion waitlist, with a required email, name and country.
 */
namespace RalleTo.Domain.Entities;

public class ExpansionWaitlistEntry : BaseEntity
{
    public required string Email { get; set; }
    public required string Name { get; set; }
    public required string Country { get; set; }
    public string? Organisation { get; set; }
    public string? Role { get; set; }
    public string? Phone { get; set; }
    public string? Notes { get; set; }

    /// <summary>
    /// Source defaults to "landing", while ContactedAt, ContactedBy and InternalNote stay null
    /// until set.
    /// </summary>
    public string Source { get; set; } = "landing";
    public DateTimeOffset? ContactedAt { get; set; }
    public string? ContactedBy { get; set; }
    public string? InternalNote { get; set; }
}
