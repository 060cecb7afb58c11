/*
 * Stores a hashed one-time code for a parent, together with its expiry time.
 */
namespace RalleTo.Domain.Entities;

public class ParentOtpRequest : BaseEntity
{
    public required Guid ParentId { get; set; }
    public required string CodeHash { get; set; }
    public DateTimeOffset ExpiresAt { get; set; }
}
