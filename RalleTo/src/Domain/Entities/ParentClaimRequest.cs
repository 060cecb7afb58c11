/*
 * Holds a pending claim linking a phone contact to a student. Only a hash of the code is kept,
 * together with an expiry time.
 */
namespace RalleTo.Domain.Entities;

public class ParentClaimRequest : BaseEntity
{
    public required Guid StudentId { get; set; }
    public required string PhoneNumber { get; set; }
    public required string ContactName { get; set; }
    public required string Relationship { get; set; }
    public required string CodeHash { get; set; }
    public DateTimeOffset ExpiresAt { get; set; }
}
