/*
 * Names the fee templates to copy and the academic year, with an optional term, that receives
 * them.
 */
namespace RalleTo.Application.FeeTemplates;

public record CopyFeeTemplatesRequest
{
    public List<Guid> TemplateIds { get; init; } = new();
    public Guid TargetAcademicYearId { get; init; }
    public Guid? TargetTermId { get; init; }
}
