/*
 * Request, query and response records for expenses and for their totals grouped by category.
 * Create and update requests can carry an uploaded receipt as an IFormFile, which is why the
 * ASP.NET Core HTTP namespace is imported. Money travels as decimal amounts in major currency
 * units.
 */
using Microsoft.AspNetCore.Http;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Expenses;

public record CreateExpenseRequest
{
    public Guid ExpenseCategoryId { get; init; }
    public string Description { get; init; } = string.Empty;
    /// <summary>
    /// The amount is a decimal in major units, as the name suffix marks, rather than a count of
    /// minor units.
    /// </summary>
    public decimal AmountMajor { get; init; }
    public DateOnly ExpenseDate { get; init; }
    public string? Vendor { get; init; }
    /// <summary>
    /// If a request leaves the payment method out, it defaults to Cash.
    /// </summary>
    public ExpensePaymentMethod PaymentMethod { get; init; } = ExpensePaymentMethod.Cash;
    public string? Notes { get; init; }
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
    /// This defaults to false, so a request that omits it does not ask for the receipt to be
    /// removed.
    /// </summary>
    public bool RemoveReceipt { get; init; }
}

public record ExpenseQuery
{
    /// <summary>
    /// Page 1 with 20 rows is the default when the query leaves paging out.
    /// </summary>
    public int Page { get; init; } = 1;
    public int PageSize { get; init; } = 20;
    public Guid? ExpenseCategoryId { get; init; }
    /// <summary>
    /// Both bounds are nullable, so a query can set either one, both or neither.
    /// </summary>
    public DateOnly? From { get; init; }
    public DateOnly? To { get; init; }
    public string? Search { get; init; }

    /// <summary>
    /// When non-empty, restrict the result set to rows whose Id is in this list.
    /// </summary>
    public List<Guid>? Ids { get; init; }
}

public record ExpenseDto
{
    public Guid Id { get; init; }
    public Guid ExpenseCategoryId { get; init; }
    public string ExpenseCategoryName { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public decimal AmountMajor { get; init; }
    public DateOnly ExpenseDate { get; init; }
    public string? Vendor { get; init; }
    /// <summary>
    /// The payment method is a string here, while the requests carry it as the ExpensePaymentMethod
    /// enum.
    /// </summary>
    public string PaymentMethod { get; init; } = string.Empty;
    public string? ReceiptUrl { get; init; }
    public string RecordedByActor { get; init; } = string.Empty;
    public string? Notes { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
}

public record ExpenseCategorySummaryDto
{
    public Guid ExpenseCategoryId { get; init; }
    public string ExpenseCategoryName { get; init; } = string.Empty;
    public decimal TotalMajor { get; init; }
    public int Count { get; init; }
}

public record ExpenseSummaryDto
{
    public decimal TotalMajor { get; init; }
    /// <summary>
    /// ByCategory starts as an empty list, so it is never null when the property is not set.
    /// </summary>
    public List<ExpenseCategorySummaryDto> ByCategory { get; init; } = [];
}
