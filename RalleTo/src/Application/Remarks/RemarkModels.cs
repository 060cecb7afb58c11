/*
 * Request and response records for the term remarks workflow. RemarkContext holds the academic
 * year, classroom and term ids, and RemarkRosterQuery and SaveRemarksRequest inherit it, so a
 * roster read and a save name the same scope. A roster result pairs one page of student rows with
 * class-wide counts. RemarkEntry items are keyed by enrollment id, while RemarkActionRequest
 * refers to existing remarks by their own ids. StudentRemarkDto adds the submitted, approved,
 * returned and closed audit trail.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.Remarks;

/// <summary>
/// Base scope record: the derived records get these three ids through record inheritance rather
/// than declaring them again.
/// </summary>
public record RemarkContext
{
    public Guid AcademicYearId { get; init; }
    public Guid ClassRoomId { get; init; }
    public Guid TermId { get; init; }
}

public record RemarkRosterQuery : RemarkContext
{
    /// <summary>
    /// Defaults apply when the caller omits paging, giving page 1 of 25 rows; a null Search means
    /// no text filter is supplied.
    /// </summary>
    public int Page { get; init; } = 1;
    public int PageSize { get; init; } = 25;
    public string? Search { get; init; }
}

public record RosterRemarkDto
{
    public Guid EnrollmentId { get; init; }
    public Guid StudentId { get; init; }
    public string AdmissionNumber { get; init; } = string.Empty;
    public string FullName { get; init; } = string.Empty;
    public string? ImageUrl { get; init; }
    /// <summary>
    /// RemarkId and the remark fields are nullable, so a row can describe an enrolled student who
    /// has no remark yet.
    /// </summary>
    public Guid? RemarkId { get; init; }
    public string? Conduct { get; init; }
    public string? Interest { get; init; }
    public string? Attitude { get; init; }
    public string? TeachersRemarks { get; init; }
    public int? DaysPresent { get; init; }
    public string Status { get; init; } = string.Empty;
    public bool IsLocked { get; init; }
    public bool IsClosed { get; init; }
    public string? ReturnedReason { get; init; }
}

public record RemarkRosterResult
{
    /// <summary>
    /// Starts as an empty page rather than null; CompletedCount and TotalStudents are separate from
    /// it and not limited to the current page.
    /// </summary>
    public PagedResult<RosterRemarkDto> Students { get; init; } = new();
    public int CompletedCount { get; init; }
    public int TotalStudents { get; init; }
    public int? TotalSchoolDays { get; init; }
}

public record SaveRemarksRequest : RemarkContext
{
    /// <summary>
    /// Each entry is matched by enrollment, not remark id, so an entry can refer to a student whose
    /// remark does not exist yet.
    /// </summary>
    public List<RemarkEntry> Entries { get; init; } = new();
}

public record RemarkEntry
{
    public Guid EnrollmentId { get; init; }
    public string? Conduct { get; init; }
    public string? Interest { get; init; }
    public string? Attitude { get; init; }
    public string? TeachersRemarks { get; init; }
    public int? DaysPresent { get; init; }
}

public record RemarkActionRequest
{
    /// <summary>
    /// Defaults to an empty list; Reason is optional and may stay null.
    /// </summary>
    public List<Guid> RemarkIds { get; init; } = [];
    public string? Reason { get; init; }
}

public record StudentRemarkDto
{
    public Guid Id { get; init; }
    public Guid EnrollmentId { get; init; }
    public Guid TermId { get; init; }
    public string? Conduct { get; init; }
    public string? Interest { get; init; }
    public string? Attitude { get; init; }
    public string? TeachersRemarks { get; init; }
    public int? DaysPresent { get; init; }
    public string Status { get; init; } = string.Empty;
    public DateTimeOffset? SubmittedAt { get; init; }
    public string? SubmittedBy { get; init; }
    public DateTimeOffset? ApprovedAt { get; init; }
    public string? ApprovedBy { get; init; }
    public string? ReturnedReason { get; init; }
    public DateTimeOffset? ClosedAt { get; init; }
    public string? ClosedBy { get; init; }
}
