/*
 * A minimal id-and-name projection of an expense category, sized for selection lists.
 */
namespace RalleTo.Application.Expenses;

public record ExpenseCategorySelectDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
}
