/*
 * Inventory data for a school: categories, items with a unit of measure, and dispersal records. A
 * dispersal record issues a quantity of an item variant to a student, a staff member or an
 * admission application, and it keeps the issuer, time, reference and unit cost at issue.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

public class InventoryCategory : BaseEntity
{
    public Guid SchoolId { get; set; }
    public required string Name { get; set; }
    public string? Description { get; set; }
}

public class InventoryDispersalRecord : BaseEntity
{
    public Guid SchoolId { get; set; }
    public Guid VariantId { get; set; }
    public InventoryItemVariant? Variant { get; set; }
    public int Quantity { get; set; }
    /// <summary>
    /// All three recipient ids are nullable. RecipientType names which kind applies, and nothing
    /// here ties the type to which id is set.
    /// </summary>
    public InventoryDispersalRecipientType RecipientType { get; set; }
    public Guid? RecipientStudentId { get; set; }
    public Student? RecipientStudent { get; set; }
    public Guid? RecipientStaffId { get; set; }
    public Staff? RecipientStaff { get; set; }
    public Guid? RecipientApplicationId { get; set; }
    public AdmissionApplication? RecipientApplication { get; set; }
    /// <summary>
    /// Stamped with the UTC time at construction, as CreatedAt is.
    /// </summary>
    public DateTimeOffset IssuedAt { get; set; } = DateTimeOffset.UtcNow;
    public Guid? IssuedByUserId { get; set; }
    public SchoolUser? IssuedByUser { get; set; }
    public string? Reference { get; set; }
    public string? Notes { get; set; }
    /// <summary>
    /// A nullable long, so a record can carry no cost at issue.
    /// </summary>
    public long? UnitCostAtIssueMinor { get; set; }
    public Guid? BatchId { get; set; }
}

public class InventoryItem : BaseEntity
{
    public Guid SchoolId { get; set; }
    public Guid CategoryId { get; set; }
    public InventoryCategory? Category { get; set; }
    public required string Name { get; set; }
    public string? Description { get; set; }
    public required string UnitOfMeasure { get; set; }
    /// <summary>
    /// IsActive starts true for a new item.
    /// </summary>
    public bool IsActive { get; set; } = true;
}
