/*
 * A school expense is filed under a category and records an amount, a date, a payment method and
 * the recording actor. The categories themselves are scoped to a school.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

public class Expense : BaseEntity
{
    public Guid SchoolId { get; set; }
    public Guid ExpenseCategoryId { get; set; }
    public ExpenseCategory? ExpenseCategory { get; set; }
    public required string Description { get; set; }
    /// <summary>
    /// A long, so amounts are whole numbers with no fractional part.
    /// </summary>
    public long AmountMinor { get; set; }
    public DateOnly ExpenseDate { get; set; }
    public string? Vendor { get; set; }
    public ExpensePaymentMethod PaymentMethod { get; set; }
    public string? ReceiptUrl { get; set; }
    public required string RecordedByActor { get; set; }
    public string? Notes { get; set; }
}

public class ExpenseCategory : BaseEntity
{
    public Guid SchoolId { get; set; }
    public required string Name { get; set; }
    public string? Description { get; set; }
}
