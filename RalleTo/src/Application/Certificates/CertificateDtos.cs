/*
 * Carries certificate data between the application layer and its callers. CertificateDto is a flat
 * read model that joins the student, academic year, term, signatories and approval trail into one
 * record. CertificateHistoryQuery holds the optional filters and paging for listing certificates.
 * Type and status travel as strings in the read model but as nullable enums in the query.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Certificates;

public record CertificateDto
{
    public Guid Id { get; init; }
    public Guid StudentId { get; init; }
    public string StudentName { get; init; } = string.Empty;
    public string AdmissionNumber { get; init; } = string.Empty;
    public string? StudentImageUrl { get; init; }
    public string Type { get; init; } = string.Empty;
    public string Title { get; init; } = string.Empty;
    public string? AchievementText { get; init; }
    public Guid AcademicYearId { get; init; }
    public string AcademicYearName { get; init; } = string.Empty;
    public Guid? TermId { get; init; }
    public string? TermName { get; init; }
    public string PaperSize { get; init; } = string.Empty;
    public string? PrimaryColor { get; init; }
    public string? SecondaryColor { get; init; }
    public string? Signatory1Name { get; init; }
    public string? Signatory1Title { get; init; }
    /// <summary>
    /// Each signatory has a separate electronic-signature flag, so one can sign electronically
    /// while the other does not.
    /// </summary>
    public bool Signatory1UseElectronicSignature { get; init; }
    public string? Signatory2Name { get; init; }
    public string? Signatory2Title { get; init; }
    public bool Signatory2UseElectronicSignature { get; init; }
    public string Status { get; init; } = string.Empty;
    public string? CertificateNumber { get; init; }
    public Guid? BatchId { get; init; }
    public string CreatedBy { get; init; } = string.Empty;
    public DateTimeOffset CreatedAt { get; init; }
    public DateTimeOffset? SubmittedAt { get; init; }
    public string? SubmittedBy { get; init; }
    public DateTimeOffset? ApprovedAt { get; init; }
    public string? ApprovedBy { get; init; }
    public string? ReturnedReason { get; init; }
    /// <summary>
    /// Editability arrives as its own flag, so the caller does not work it out from Status.
    /// </summary>
    public bool IsEditable { get; init; }
}

public record CertificateHistoryQuery
{
    public Guid? StudentId { get; init; }
    public CertificateType? Type { get; init; }
    public ApprovalStatus? Status { get; init; }
    public Guid? AcademicYearId { get; init; }
    public Guid? BatchId { get; init; }
    public string? Search { get; init; }
    /// <summary>
    /// Paging starts at page 1 with 20 items when the caller leaves Page and PageSize unset. No
    /// range is enforced here, so zero or negative values pass through to whatever handles the
    /// query.
    /// </summary>
    public int Page { get; init; } = 1;
    public int PageSize { get; init; } = 20;
}
