/*
 * A subject name with optional code and core flag, carrying no school id.
 */
namespace RalleTo.Domain.Entities;

public class SubjectTemplate : BaseEntity
{
    public required string Name { get; set; }
    public string? Code { get; set; }
    public bool IsCore { get; set; }
}
