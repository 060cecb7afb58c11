/*
 * Records that carry data in and out of student-bill operations: a filtered, paged list query,
 * three request bodies for excluding, cancelling or re-pricing a bill, and a list row. They hold
 * values only, with no logic or shared state.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Application.StudentBills;

public record StudentBillQuery
{
    /// <summary>
    /// Page starts at 1 and PageSize at 20 when an initializer leaves them unset.
    /// </summary>
    public int Page { get; init; } = 1;
    public int PageSize { get; init; } = 20;
    public Guid? TermId { get; init; }
    public StudentSearchField? SearchField { get; init; }
    public string? Search { get; init; }
    public Guid? FeeCategoryId { get; init; }
    /// <summary>
    /// Status is a plain string, unlike SearchField's enum, so this type puts no limit on its
    /// values.
    /// </summary>
    public string? Status { get; init; }
}

public record ExcludeBillRequest
{
    public decimal ExclusionAmount { get; init; }
    /// <summary>
    /// Defaults to empty, so an omitted reason is never null.
    /// </summary>
    public string ExclusionReason { get; init; } = string.Empty;
}

public record CancelBillRequest
{
    public string CancellationReason { get; init; } = string.Empty;
}

public record UpdateBillAmountRequest
{
    public decimal NewAmount { get; init; }
    public string Reason { get; init; } = string.Empty;
}

public record StudentBillListItemDto
{
    public Guid Id { get; init; }
    public string BillNumber { get; init; } = string.Empty;
    public Guid StudentId { get; init; }
    public string StudentName { get; init; } = string.Empty;
    public string AdmissionNumber { get; init; } = string.Empty;
    public string? ImageUrl { get; init; }
    public string FeeCategoryName { get; init; } = string.Empty;
    public string ClassName { get; init; } = string.Empty;
    public string TermName { get; init; } = string.Empty;
    /// <summary>
    /// These four amounts are set independently, and this record enforces no arithmetic between
    /// them.
    /// </summary>
    public decimal OriginalAmount { get; init; }
    public decimal ExclusionAmount { get; init; }
    public decimal AmountPaid { get; init; }
    public decimal AmountDue { get; init; }
    public bool IsExcluded { get; init; }
    public string Status { get; init; } = string.Empty;
    public DateTimeOffset CreatedAt { get; init; }
}
