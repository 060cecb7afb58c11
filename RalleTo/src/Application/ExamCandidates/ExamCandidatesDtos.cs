/*
 * Plain records that carry request and result data for exam candidate operations: bulk marking a
 * classroom for an academic year, updating subjects, setting an index number, downloading slips in
 * bulk, paged filtered queries and file export. They hold no logic and expose only init-only
 * properties.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Application.ExamCandidates;

// -------------------------------------------------------------------
// Bulk mark
// -------------------------------------------------------------------
public record BulkMarkCandidatesRequest
{
    public Guid ClassRoomId { get; init; }
    public Guid AcademicYearId { get; init; }
}

public record BulkMarkCandidatesResult
{
    public int Created { get; init; }
    public int AlreadyMarked { get; init; }
}

// -------------------------------------------------------------------
// Update subjects
// -------------------------------------------------------------------
public record UpdateSubjectsRequest
{
    /// <summary>
    /// Both lists start empty, so a request built without them holds empty lists rather than null.
    /// </summary>
    public List<Guid> CoreSubjectIds { get; init; } = new();
    public List<Guid> ElectiveSubjectIds { get; init; } = new();
}

// -------------------------------------------------------------------
// Set index number
// -------------------------------------------------------------------
public record SetIndexNumberRequest
{
    public string? IndexNumber { get; init; }
    public string? Notes { get; init; }
}

// -------------------------------------------------------------------
// Bulk download slips
// -------------------------------------------------------------------
public record BulkDownloadSlipsRequest
{
    /// <summary>
    /// Starts empty, so an omitted list holds no IDs rather than null.
    /// </summary>
    public List<Guid> CandidateIds { get; init; } = new();
}

// -------------------------------------------------------------------
// Query candidates
// -------------------------------------------------------------------
public record ExamCandidateQuery
{
    public Guid? AcademicYearId { get; init; }
    public Guid? ClassRoomId { get; init; }
    public ExamCandidateRegistrationStatus? Status { get; init; }
    public string? Search { get; init; }
    /// <summary>
    /// These default to 1 and 20 when unset; no range check is made here, so zero or negative
    /// values pass through unchanged.
    /// </summary>
    public int Page { get; init; } = 1;
    public int PageSize { get; init; } = 20;
}

// -------------------------------------------------------------------
// Export
// -------------------------------------------------------------------
public record ExamCandidateListFileDto
{
    /// <summary>
    /// Marked required, so any object initializer must set both the bytes and the file name.
    /// </summary>
    public required byte[] Content { get; init; }
    public required string FileName { get; init; }
}
