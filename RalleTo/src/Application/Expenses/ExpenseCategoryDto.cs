/*
 * Carries an expense category's id, name, optional description and creation time back to callers.
 */
namespace RalleTo.Application.Expenses;

public record ExpenseCategoryDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string? Description { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
}
