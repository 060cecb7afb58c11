/*
 * Input for dispersing a quantity of one inventory variant to a recipient, given as a type plus
 * nullable student, staff or application ids, with optional reference and notes.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Inventory;

public record CreateInventoryDispersalRequest
{
    public Guid VariantId { get; init; }
    public int Quantity { get; init; }
    public InventoryDispersalRecipientType RecipientType { get; init; }
    public Guid? RecipientStudentId { get; init; }
    public Guid? RecipientStaffId { get; init; }
    public Guid? RecipientApplicationId { get; init; }
    public string? Reference { get; init; }
    public string? Notes { get; init; }
}
