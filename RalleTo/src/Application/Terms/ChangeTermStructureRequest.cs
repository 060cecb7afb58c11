/*
 * Request record combining an academic start year, term entries (empty list by default) and a flag
 * for copying fee templates.
 */
namespace RalleTo.Application.Terms;

public record ChangeTermStructureRequest
{
    public int AcademicYearStartYear { get; init; }
    public List<ChangeTermRequest> Terms { get; init; } = [];
    public bool CopyFeeTemplatesFromPreviousYear { get; init; }
}
