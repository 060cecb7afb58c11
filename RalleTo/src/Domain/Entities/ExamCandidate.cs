/*
 * Registers a student as an exam candidate for an academic year and exam type. It holds the core
 * and elective subject ids as lists that start empty, plus an optional link to a certificate.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

public class ExamCandidate : BaseEntity
{
    public Guid SchoolId { get; set; }
    public Guid StudentId { get; set; }
    public Student? Student { get; set; }
    public Guid AcademicYearId { get; set; }
    public AcademicYear? AcademicYear { get; set; }
    public ExamType ExamType { get; set; }
    public string? IndexNumber { get; set; }
    public ExamCandidateRegistrationStatus RegistrationStatus { get; set; }
    public List<Guid> CoreSubjectIds { get; set; } = new();
    public List<Guid> ElectiveSubjectIds { get; set; } = new();
    public string? Notes { get; set; }
    public Guid? CertificateId { get; set; }
    public Certificate? Certificate { get; set; }
    /// <summary>
    /// Required, so a candidate cannot be created without naming its creator.
    /// </summary>
    public required string CreatedBy { get; set; }
}
