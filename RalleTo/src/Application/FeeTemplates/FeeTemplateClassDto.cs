/*
 * Pairs a classroom id with its name, which defaults to empty rather than null.
 */
namespace RalleTo.Application.FeeTemplates;

public record FeeTemplateClassDto
{
    public Guid ClassRoomId { get; init; }
    public string ClassName { get; init; } = string.Empty;
}
