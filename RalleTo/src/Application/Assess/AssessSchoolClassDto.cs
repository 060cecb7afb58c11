/*
 * Holds a school class's id and name; Name defaults to empty.
 */
namespace RalleTo.Application.Assess;

public class AssessSchoolClassDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
}
