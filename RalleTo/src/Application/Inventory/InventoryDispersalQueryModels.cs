using RalleTo.Domain.Enums;

namespace RalleTo.Application.Inventory;

/// <summary>
/// Filter values for the per-student inventory issued-history page and export. Every
/// property is optional: the page passes whichever subset the user picked.
/// </summary>
public abstract record InventoryDispersalFilter
{
	/// <summary>
	/// Restricts history to one item (all of that item's variants) when set.
	/// </summary>
	public Guid? ItemId { get; init; }

	/// <summary>
	/// Restricts history to one specific variant when set. Combines with
	/// <see cref="ItemId"/>: a variant id already implies its item, so passing both is
	/// allowed but never required.
	/// </summary>
	public Guid? VariantId { get; init; }

	/// <summary>
	/// Confines history to a single student.
	/// </summary>
	public Guid? StudentId { get; init; }

	/// <summary>
	/// Confines history to a single staff member.
	/// </summary>
	public Guid? StaffId { get; init; }

	/// <summary>
	/// Confines history to a single application recipient.
	/// </summary>
	public Guid? ApplicationId { get; init; }

	/// <summary>
	/// Confines history to the lines dispensed under one issuance batch.
	/// </summary>
	public Guid? BatchId { get; init; }

	/// <summary>
	/// Restricts history to one clothing size when set.
	/// </summary>
	public string? Size { get; init; }

	/// <summary>
	/// Earliest dispensing time included, inclusive.
	/// </summary>
	public DateOnly? DateFrom { get; init; }

	/// <summary>
	/// Latest dispensing time included, inclusive.
	/// </summary>
	public DateOnly? DateTo { get; init; }
}

/// <summary>
/// Everything the per-student inventory issued-history page needs in one round trip:
/// the filter, plus the page number and page size for the result grid.
/// </summary>
public record InventoryDispersalHistoryQuery : InventoryDispersalFilter
{
	/// <summary>
	/// One-based page number; defaults to the first page when the caller omits it.
	/// </summary>
	public int Page { get; init; } = 1;

	/// <summary>
	/// Rows per page of the result grid; defaults to 20 when the caller omits it.
	/// </summary>
	public int PageSize { get; init; } = 20;
}

/// <summary>
/// One row of the per-student inventory issued-history grid – one line, against one
/// variant, that has left the store.
/// </summary>
public record InventoryDispersalRecordDto
{
	/// <summary>
	/// Identifies the issued line itself, not the variant or the recipient.
	/// </summary>
	public Guid Id { get; init; }

	public Guid VariantId { get; init; }

	public string ItemName { get; init; } = string.Empty;

	public string VariantLabel { get; init; } = string.Empty;

	public string? Size { get; init; }

	/// <summary>
	/// Units handed out on this line; the line total is this times UnitCostAtIssueMajor.
	/// </summary>
	public int Quantity { get; init; }

	public InventoryDispersalRecipientType RecipientType { get; init; }

	/// <summary>
	/// Only the recipient id matching RecipientType is expected to be set; the other two recipient
	/// ids and names stay null.
	/// </summary>
	public Guid? RecipientStudentId { get; init; }

	public string? RecipientStudentName { get; init; }

	public Guid? RecipientStaffId { get; init; }

	public string? RecipientStaffName { get; init; }

	public Guid? RecipientApplicationId { get; init; }

	public string? RecipientApplicationName { get; init; }

	/// <summary>
	/// Full name of the user who issued the line, or null for lines issued before who
	/// was recorded.
	/// </summary>
	public string? IssuedByName { get; init; }

	/// <summary>
	/// Dispensing time with its offset; the DateFrom and DateTo filters compare whole dates only.
	/// </summary>
	public DateTimeOffset IssuedAt { get; init; }

	public string? Reference { get; init; }

	public string? Notes { get; init; }

	/// <summary>
	/// What one unit of the stock costs, in major currency units (or null for lines
	/// issued before cost was captured). Multiply by <see cref="Quantity"/> for the line
	/// total – never invented.
	/// </summary>
	public decimal? UnitCostAtIssueMajor { get; init; }

	/// <summary>
	/// The issuance batch the line was dispensed under, or null for a line issued outside
	/// a batch.
	/// </summary>
	public Guid? BatchId { get; init; }
}

/// <summary>
/// One entry in the history page's recipient name autocomplete. The field is a single
/// free-text box whose suggestions mix students, staff and applications, so a pick
/// carries the kind alongside the id (which kind a free-text value resolves to is
/// otherwise ambiguous).
/// </summary>
public record InventoryDispersalRecipientOptionDto
{
	/// <summary>
	/// Means a student, staff or application id depending on Type, so it is never used without
	/// Type.
	/// </summary>
	public Guid Id { get; init; }

	public InventoryDispersalRecipientType Type { get; init; }

	/// <summary>
	/// Display text for the suggestion; an empty string rather than null when no name is set.
	/// </summary>
	public string Name { get; init; } = string.Empty;

	/// <summary>
	/// Optional secondary text shown under the name in the suggestion list.
	/// </summary>
	public string? Subtitle { get; init; }
}
