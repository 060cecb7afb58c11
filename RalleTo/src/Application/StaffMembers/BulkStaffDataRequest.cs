/*
 * Holds staff identifiers as a read-only list, defaulting to empty.
 */
namespace RalleTo.Application.StaffMembers;

public record BulkStaffDataRequest
{
    public IReadOnlyList<Guid> Ids { get; init; } = Array.Empty<Guid>();
}
