/*
 * Carries the list of staff identifiers for a bulk delete.
 */
namespace RalleTo.Application.StaffMembers;

public record BulkDeleteStaffRequest
{
    public List<Guid> Ids { get; init; } = [];
}
