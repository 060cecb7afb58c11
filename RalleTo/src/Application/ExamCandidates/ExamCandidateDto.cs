/*
 * Describes an exam candidate for the application layer as init-only records: the candidate with
 * its student, class, academic year, exam type, registration status and subject lists, plus a
 * small subject entry holding only an id and a name.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Application.ExamCandidates;

public record ExamCandidateDto
{
    public Guid Id { get; init; }

    public Guid StudentId { get; init; }

    public string StudentName { get; init; } = string.Empty;

    public string AdmissionNumber { get; init; } = string.Empty;

    /// <summary>
    /// Class room and class name are nullable, unlike the academic year, so a candidate may carry
    /// no class.
    /// </summary>
    public Guid? ClassRoomId { get; init; }

    public string? ClassName { get; init; }

    public Guid AcademicYearId { get; init; }

    public string AcademicYearName { get; init; } = string.Empty;

    public ExamType ExamType { get; init; }

    public string? IndexNumber { get; init; }

    public string? Notes { get; init; }

    public ExamCandidateRegistrationStatus RegistrationStatus { get; init; }

    /// <summary>
    /// Both subject lists start as empty lists rather than null, so callers can enumerate them
    /// without a null check.
    /// </summary>
    public List<ExamCandidateSubjectDto> CoreSubjects { get; init; } = new();

    public List<ExamCandidateSubjectDto> ElectiveSubjects { get; init; } = new();

    public Guid? CertificateId { get; init; }

    public bool SlipAvailable { get; init; }

    public string CreatedBy { get; init; } = string.Empty;

    public DateTimeOffset CreatedAt { get; init; }
}

public record ExamCandidateSubjectDto
{
    public Guid Id { get; init; }

    public string SubjectName { get; init; } = string.Empty;
}
