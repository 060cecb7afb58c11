/*
 * Records that carry fee category data in and out of the application layer: the create and update
 * requests share the same name-and-description shape, while the full and select views add the
 * identifier.
 */
namespace RalleTo.Application.FeeCategories;

public record CreateFeeCategoryRequest
{
    public string Name { get; init; } = string.Empty;
    public string? Description { get; init; }
}

public record UpdateFeeCategoryRequest
{
    public string Name { get; init; } = string.Empty;
    public string? Description { get; init; }
}

public record FeeCategoryDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string? Description { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
}

public record FeeCategorySelectDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
}
