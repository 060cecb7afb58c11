using Microsoft.AspNetCore.Http;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Expenses;

public record CreateExpenseRequest
{
    public Guid ExpenseCategoryId { get; init; }
    public string Description { get; init; } = string.Empty;
    /// <summary>
    /// Amount in major currency units, such as whole units with a decimal fraction rather than
    /// minor units.
    /// </summary>
    public decimal AmountMajor { get; init; }
    public DateOnly ExpenseDate { get; init; }
    public string? Vendor { get; init; }
    public ExpensePaymentMethod PaymentMethod { get; init; } = ExpensePaymentMethod.Cash;
    public string? Notes { get; init; }
    /// <summary>
    /// Optional uploaded receipt file; null means none was sent.
    /// </summary>
    public IFormFile? Receipt { get; init; }
}

public record UpdateExpenseRequest
{
    public Guid ExpenseCategoryId { get; init; }
    public string Description { get; init; } = string.Empty;
    public decimal AmountMajor { get; init; }
    public DateOnly ExpenseDate { get; init; }
    public string? Vendor { get; init; }
    public ExpensePaymentMethod PaymentMethod { get; init; } = ExpensePaymentMethod.Cash;
    public string? Notes { get; init; }
    public IFormFile? Receipt { get; init; }
    /// <summary>
    /// Lets a receipt be cleared on edit, since a null Receipt alone cannot tell "no change" from
    /// "remove".
    /// </summary>
    public bool RemoveReceipt { get; init; }
}
