/*
 * Holds the input fields for creating an expense category: a name and an optional description.
 */
namespace RalleTo.Application.Expenses;

public record CreateExpenseCategoryRequest
{
    public string Name { get; init; } = string.Empty;
    public string? Description { get; init; }
}
