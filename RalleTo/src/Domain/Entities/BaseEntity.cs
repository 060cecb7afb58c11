/*
 * Base for the entity types: a new instance gets a random Id and the current UTC time at
 * construction, and an initializer may replace either.
 */
namespace RalleTo.Domain.Entities;

public abstract class BaseEntity
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
    public DateTimeOffset? UpdatedAt { get; set; }
}
