/*
 * Carries one academic year's supplementary census facts for a school export: optional room and
 * toilet counts, yes/no facility flags, and who last changed them and when.
 */
namespace RalleTo.Application.SchoolDataExports;

public record CensusSupplementDto
{
    public Guid AcademicYearId { get; init; }
    public string AcademicYearName { get; init; } = string.Empty;

    public int? ClassroomCount { get; init; }
    public int? ToiletCountBoys { get; init; }
    public int? ToiletCountGirls { get; init; }
    public bool HasLibrary { get; init; }
    public bool HasComputerLab { get; init; }
    public bool HasElectricity { get; init; }
    public bool HasPotableWaterSource { get; init; }

    public DateTimeOffset? UpdatedAt { get; init; }

    public string? UpdatedBy { get; init; }
}
