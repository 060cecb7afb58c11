/*
 * Admin email and phone; null! defaults mean both must be assigned.
 */
namespace RalleTo.Application.Schools;

public record SchoolAdminContactStatusDto
{
    public string AdminEmail { get; init; } = null!;
    public string AdminPhone { get; init; } = null!;
}
