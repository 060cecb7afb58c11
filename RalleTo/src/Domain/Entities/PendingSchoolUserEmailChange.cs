/*
 * Holds a school user's requested new email, together with a hashed code and an expiry time.
 */
namespace RalleTo.Domain.Entities;

public class PendingSchoolUserEmailChange : BaseEntity
{
    public Guid SchoolUserId { get; set; }
    public required string NewEmail { get; set; }
    public required string CodeHash { get; set; }
    public DateTimeOffset ExpiresAt { get; set; }
}
