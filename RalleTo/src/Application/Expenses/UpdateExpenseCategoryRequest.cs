/*
 * Holds the replacement name and optional description for updating an expense category.
 */
namespace RalleTo.Application.Expenses;

public record UpdateExpenseCategoryRequest
{
    public string Name { get; init; } = string.Empty;
    public string? Description { get; init; }
}
