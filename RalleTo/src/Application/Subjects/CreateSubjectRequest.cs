/*
 * Holds the name, optional code and core flag for creating a subject; IsCore defaults to false.
 */
namespace RalleTo.Application.Subjects;

public record CreateSubjectRequest
{
    public string SubjectName { get; init; } = string.Empty;
    public string? SubjectCode { get; init; }
    public bool IsCore { get; init; } = false;
}
