/*
 * A named record with its owner's required name and email and an optional phone number.
 */
namespace RalleTo.Domain.Entities;

public class SchoolGroup : BaseEntity
{
    public required string Name { get; set; }

    public required string OwnerName { get; set; }

    public required string OwnerEmail { get; set; }

    public string? OwnerPhone { get; set; }
}
