/*
 * Stores a hashed authorization token for a school's admin contact change, with the user who
 * authorized it and an expiry time.
 */
namespace RalleTo.Domain.Entities;

public class SchoolAdminContactChangeAuthorization : BaseEntity
{
    public required Guid SchoolId { get; set; }
    public required Guid AuthorizedByUserId { get; set; }
    public required string TokenHash { get; set; }
    public DateTimeOffset ExpiresAt { get; set; }
}
