/*
 * Data records for enrollment work: one read model describes a student's placement in a class for
 * an academic year, with display fields such as names and gender. Request records cover enrolling,
 * moving a student to a new class, and promoting, graduating or withdrawing many enrollments at
 * once by enrollment id.
 */
namespace RalleTo.Application.Enrollments;

public record EnrollmentDto
{
    public Guid Id { get; init; }
    public Guid StudentId { get; init; }
    public string StudentName { get; init; } = string.Empty;
    public string AdmissionNumber { get; init; } = string.Empty;
    public string? StudentImageUrl { get; init; }
    public string StudentGender { get; init; } = string.Empty;
    public Guid ClassRoomId { get; init; }
    public string ClassName { get; init; } = string.Empty;
    public Guid AcademicYearId { get; init; }
    public string AcademicYearName { get; init; } = string.Empty;
    public DateOnly EnrollmentDate { get; init; }
    public string Status { get; init; } = string.Empty;
    public DateTimeOffset CreatedAt { get; init; }
}

public record EnrollStudentRequest
{
    public Guid StudentId { get; init; }
    public Guid ClassRoomId { get; init; }
    public Guid AcademicYearId { get; init; }
}

public record BulkPromoteRequest
{
    /// <summary>
    /// Defaults to an empty list, not null, when no ids are given.
    /// </summary>
    public IReadOnlyList<Guid> EnrollmentIds { get; init; } = [];
    public Guid TargetClassRoomId { get; init; }
    public Guid TargetAcademicYearId { get; init; }
}

public record BulkGraduateRequest
{
    public IReadOnlyList<Guid> EnrollmentIds { get; init; } = [];
}

public record BulkWithdrawRequest
{
    public IReadOnlyList<Guid> EnrollmentIds { get; init; } = [];
}

public record ChangeClassRequest
{
    public Guid StudentId { get; init; }
    public Guid NewClassRoomId { get; init; }
}

public record ChangeClassResultDto
{
    /// <summary>
    /// The null-forgiving default only silences nullable warnings, so whoever builds this result
    /// must set it.
    /// </summary>
    public EnrollmentDto Enrollment { get; init; } = null!;
    /// <summary>
    /// Number of bills cancelled as part of the class change.
    /// </summary>
    public int BillsCancelled { get; init; }
}
