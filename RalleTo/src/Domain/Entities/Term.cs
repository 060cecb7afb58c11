namespace RalleTo.Domain.Entities;

/// <summary>
/// A term belongs to one school and one academic year; Order, not Name, fixes its place in the
/// year.
/// </summary>
public class Term : BaseEntity
{
    /// <summary>
    /// The school id is kept on the term alongside the academic year link.
    /// </summary>
    public Guid SchoolId { get; set; }
    public Guid AcademicYearId { get; set; }
    public AcademicYear? AcademicYear { get; set; }

    /// <summary>Free text — "First Term", "1st Sem", "Term One" all allowed.</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>Display order within the academic year — 1, 2, 3, ….</summary>
    public int Order { get; set; }

    /// <summary>
    /// Fixed number of school days in this term (e.g. 65). Null means no attendance-rate target
    /// is configured for the term — the attendance rate UI shows "—" in that case.
    /// </summary>
    public int? TotalSchoolDays { get; set; }

    /// <summary>
    /// When true, the daily attendance list's per-student Remark column is enabled for this
    /// term. When false, the column is hidden and no remark data can be saved.
    /// </summary>
    public bool UseRemarksForAttendance { get; set; }

    /// <summary>
    /// New terms start active.
    /// </summary>
    public bool IsActive { get; set; } = true;
}
