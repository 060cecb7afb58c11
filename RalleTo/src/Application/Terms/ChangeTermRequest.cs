/*
 * Record holding one term's name and order; Name defaults to empty.
 */
namespace RalleTo.Application.Terms;

public record ChangeTermRequest
{
    public string Name { get; init; } = string.Empty;

    public int Order { get; init; }
}
