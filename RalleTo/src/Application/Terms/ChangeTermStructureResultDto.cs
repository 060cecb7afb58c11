/*
 * Result record giving an academic year's id and name, its terms as TermDto items, and counts of
 * copied fee templates and class subjects.
 */
namespace RalleTo.Application.Terms;

public record ChangeTermStructureResultDto
{
    public Guid AcademicYearId { get; init; }
    public string AcademicYearName { get; init; } = string.Empty;
    public List<TermDto> Terms { get; init; } = [];
    public int FeeTemplatesCopied { get; init; }
    public int ClassSubjectsCopied { get; init; }
}
