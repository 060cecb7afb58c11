/*
 * A student certificate is tied to an academic year and optionally a term. It has two signatory
 * slots, paper size and colours, and an approval trail of submit, approve and return details. The
 * second type is a job record for generating a class's report cards in bulk; it tracks counts, a
 * file URL with an expiry, and failure details.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

public class Certificate : BaseEntity
{
    public Guid SchoolId { get; set; }
    public Guid StudentId { get; set; }
    public Student? Student { get; set; }
    public Guid AcademicYearId { get; set; }
    public AcademicYear? AcademicYear { get; set; }
    public Guid? TermId { get; set; }
    public Term? Term { get; set; }
    public required string Title { get; set; }
    public required string AchievementText { get; set; }
    public string? Signatory1Name { get; set; }
    public string? Signatory1Title { get; set; }
    /// <summary>
    /// Each signatory has a name, a title and a flag for electronic signature, and every part of it
    /// is optional.
    /// </summary>
    public bool Signatory1UseElectronicSignature { get; set; }
    public string? Signatory2Name { get; set; }
    public string? Signatory2Title { get; set; }
    public bool Signatory2UseElectronicSignature { get; set; }
    public CertificatePaperSize PaperSize { get; set; }
    public string? PrimaryColor { get; set; }
    public string? SecondaryColor { get; set; }
    public Guid? BatchId { get; set; }
    /// <summary>
    /// Status starts at the enum's zero value, and the submit and approve times and actors stay
    /// null until set.
    /// </summary>
    public ApprovalStatus Status { get; set; }
    public DateTimeOffset? SubmittedAt { get; set; }
    public string? SubmittedBy { get; set; }
    public DateTimeOffset? ApprovedAt { get; set; }
    public string? ApprovedBy { get; set; }
    public string? ReturnedReason { get; set; }
    public string CreatedBy { get; set; } = string.Empty;
    /// <summary>
    /// Type defaults to Other, and CreatedBy defaults to an empty string rather than null.
    /// </summary>
    public CertificateType Type { get; set; } = CertificateType.Other;
    public string? CertificateNumber { get; set; }
    public string? VerificationToken { get; set; }
    public string? FileUrl { get; set; }
}

public class ClassReportCardBulkJob : BaseEntity
{
    public required Guid SchoolId { get; set; }
    public required Guid ClassRoomId { get; set; }
    public required Guid AcademicYearId { get; set; }
    public required Guid TermId { get; set; }
    public required Guid RequestedByUserId { get; set; }
    public required string RequestedByName { get; set; }
    public ClassReportCardJobStatus Status { get; set; }
    public string? FileProxyUrl { get; set; }
    public DateTimeOffset? ExpiresAt { get; set; }
    /// <summary>
    /// TotalStudents and IncludedCount both start at 0. NotReadyJson is a plain string, so any
    /// structure in it is left to the code that reads and writes it.
    /// </summary>
    public int TotalStudents { get; set; }
    public int IncludedCount { get; set; }
    public string? NotReadyJson { get; set; }
    public DateTimeOffset? CompletedAt { get; set; }
    public string? FailureReason { get; set; }
}
