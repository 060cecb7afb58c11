/*
 * Holds one issued-inventory row as a parent sees it, with the item name, variant label and size
 * flattened out of the variant.
 */
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.ParentApp
{
    public record ParentInventoryDispersalDto
    {
        public Guid Id { get; init; }
        public string ItemName { get; init; } = string.Empty;
        public string VariantLabel { get; init; } = string.Empty;
        public string Size { get; init; } = string.Empty;
        public int Quantity { get; init; }
        public DateTimeOffset IssuedAt { get; init; }
        /// <summary>
        /// Optional and may be null.
        /// </summary>
        public string? Reference { get; init; }
    }
}
