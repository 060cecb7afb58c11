/*
 * Input for updating a fee template, with the same fields as the create request plus an active
 * flag.
 */
namespace RalleTo.Application.FeeTemplates;

public record UpdateFeeTemplateRequest
{
    public Guid FeeCategoryId { get; init; }
    public Guid AcademicYearId { get; init; }
    public Guid TermId { get; init; }
    public decimal Amount { get; init; }
    /// <summary>
    /// Defaults to false when the caller leaves it unset.
    /// </summary>
    public bool IsActive { get; init; }

    /// <inheritdoc cref="CreateFeeTemplateRequest.ClassRoomIds"/>
    public List<Guid> ClassRoomIds { get; init; } = [];
}
