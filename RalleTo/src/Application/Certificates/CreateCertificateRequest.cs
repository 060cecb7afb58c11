/*
 * Request records that carry the data for creating, updating and bulk-creating certificates. The
 * create and update requests inherit every field from CertificateFields unchanged. The bulk
 * request repeats the same fields by hand, with a list of student ids in place of the single
 * student.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Certificates;

public record CertificateFields
{
    public Guid StudentId { get; init; }
    /// <summary>
    /// An omitted type falls back to Other, and omitted title and achievement text fall back to
    /// empty strings rather than null.
    /// </summary>
    public CertificateType Type { get; init; } = CertificateType.Other;
    public string Title { get; init; } = string.Empty;
    public string AchievementText { get; init; } = string.Empty;
    public Guid AcademicYearId { get; init; }
    public Guid? TermId { get; init; }
    public CertificatePaperSize PaperSize { get; init; }
    public string? PrimaryColor { get; init; }
    public string? SecondaryColor { get; init; }
    public string? Signatory1Name { get; init; }
    public string? Signatory1Title { get; init; }
    public bool Signatory1UseElectronicSignature { get; init; }
    public string? Signatory2Name { get; init; }
    public string? Signatory2Title { get; init; }
    public bool Signatory2UseElectronicSignature { get; init; }
}

/// <summary>
/// Record equality includes the runtime type, so a create request and an update request holding
/// identical values are not equal.
/// </summary>
public record CreateCertificateRequest : CertificateFields;

public record UpdateCertificateRequest : CertificateFields;

/// <summary>
/// This record does not derive from CertificateFields, so a field added there must also be added
/// here to keep bulk creation in step.
/// </summary>
public record BulkCreateCertificateRequest
{
    public List<Guid> StudentIds { get; init; } = [];
    public CertificateType Type { get; init; } = CertificateType.Other;
    public string Title { get; init; } = string.Empty;
    public string AchievementText { get; init; } = string.Empty;
    public Guid AcademicYearId { get; init; }
    public Guid? TermId { get; init; }
    public CertificatePaperSize PaperSize { get; init; }
    public string? PrimaryColor { get; init; }
    public string? SecondaryColor { get; init; }
    public string? Signatory1Name { get; init; }
    public string? Signatory1Title { get; init; }
    public bool Signatory1UseElectronicSignature { get; init; }
    public string? Signatory2Name { get; init; }
    public string? Signatory2Title { get; init; }
    public bool Signatory2UseElectronicSignature { get; init; }
}
