/*
 * Stores a hashed confirmation code for one payroll action at a school. The code can be bound to
 * an optional target id and an optional payload hash, and it has an expiry time.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

public class PayrollActionCodeRequest : BaseEntity
{
    public required Guid SchoolId { get; set; }
    public required PayrollConfirmationAction Action { get; set; }
    public Guid? TargetId { get; set; }
    public required string CodeHash { get; set; }
    public string? PayloadHash { get; set; }
    public DateTimeOffset ExpiresAt { get; set; }
}
