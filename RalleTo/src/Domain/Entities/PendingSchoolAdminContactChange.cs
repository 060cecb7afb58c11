/*
 * Holds a requested change to a school's admin email or phone, either of which may be null. A
 * hashed code and an expiry time guard it.
 */
namespace RalleTo.Domain.Entities;

public class PendingSchoolAdminContactChange : BaseEntity
{
    public required Guid SchoolId { get; set; }
    public required Guid RequestedByUserId { get; set; }
    public string? NewEmail { get; set; }
    public string? NewPhone { get; set; }
    public required string CodeHash { get; set; }
    public DateTimeOffset ExpiresAt { get; set; }
}
