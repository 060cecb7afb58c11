/*
 * Holds facility figures for one school and one academic year: optional counts of classrooms and
 * of boys' and girls' toilets, yes/no flags for library, computer lab, electricity and potable
 * water, and who updated the record.
 */
namespace RalleTo.Domain.Entities;

public class SchoolCensusSupplement : BaseEntity
{
    public Guid SchoolId { get; set; }
    public Guid AcademicYearId { get; set; }
    public AcademicYear AcademicYear { get; set; } = null!;

    public int? ClassroomCount { get; set; }
    public int? ToiletCountBoys { get; set; }
    public int? ToiletCountGirls { get; set; }
    public bool HasLibrary { get; set; }
    public bool HasComputerLab { get; set; }
    public bool HasElectricity { get; set; }
    public bool HasPotableWaterSource { get; set; }

    public required string UpdatedBy { get; set; }
}
