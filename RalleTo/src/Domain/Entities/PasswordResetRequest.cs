/*
 * Stores a hashed reset code for a school user, together with its expiry time.
 */
namespace RalleTo.Domain.Entities;

public class PasswordResetRequest : BaseEntity
{
    public Guid SchoolUserId { get; set; }
    public required string CodeHash { get; set; }
    public DateTimeOffset ExpiresAt { get; set; }
}
