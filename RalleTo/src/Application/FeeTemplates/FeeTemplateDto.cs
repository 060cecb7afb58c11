/*
 * Read model of one fee template, with its category, academic year, term, amount and active flag,
 * plus class and bill counts and its class list.
 */
namespace RalleTo.Application.FeeTemplates;

public record FeeTemplateDto
{
    public Guid Id { get; init; }
    public Guid FeeCategoryId { get; init; }
    public string FeeCategoryName { get; init; } = string.Empty;
    public Guid AcademicYearId { get; init; }
    public Guid TermId { get; init; }
    public decimal Amount { get; init; }
    public bool IsActive { get; init; }
    public int ClassCount { get; init; }
    public int BillCount { get; init; }
    /// <summary>
    /// Defaults to an empty array rather than null when not set.
    /// </summary>
    public IReadOnlyList<FeeTemplateClassDto> Classes { get; init; } = Array.Empty<FeeTemplateClassDto>();
    public DateTimeOffset CreatedAt { get; init; }
}
