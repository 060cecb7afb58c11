namespace RalleTo.Domain.Entities;

/// <summary>
/// A one-time code for permanent deletion of a school.
///   - IsCancellation = false : confirming a deletion request.
///   - IsCancellation = true  : authorizing a cancel of a deletion request.
/// </summary>
public class SchoolDeletionCodeRequest : BaseEntity
{
    public required Guid SchoolId { get; set; }

    public required bool IsCancellation { get; set; }

    public required string CodeHash { get; set; }

    public DateTimeOffset ExpiresAt { get; set; }
}
