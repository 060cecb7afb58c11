/*
 * Immutable input for creating a fee template that links a fee category, academic year and term to
 * an amount.
 */
namespace RalleTo.Application.FeeTemplates;

public record CreateFeeTemplateRequest
{
    public Guid FeeCategoryId { get; init; }
    public Guid AcademicYearId { get; init; }
    public Guid TermId { get; init; }
    /// <summary>
    /// Uses decimal so money amounts stay exact.
    /// </summary>
    public decimal Amount { get; init; }

    /// <summary>
    /// Classes this template assigns into.
    /// </summary>
    public List<Guid> ClassRoomIds { get; init; } = [];
}
