/*
 * Holds the data for one certificate in an immutable record with init-only properties. Required
 * members must be set when the record is created, while the motto, logo, signatory, color and
 * numbering fields may stay null.
 */
namespace EvvoRix.Reports;

public record CertificateModel
{
    public required string SchoolName { get; init; }
    public string? SchoolMotto { get; init; }
    public byte[]? SchoolLogo { get; init; }
    public required string StudentName { get; init; }
    public required string Title { get; init; }
    public required string AchievementText { get; init; }
    public string? ClassName { get; init; }
    public required string AcademicYearName { get; init; }
    public string? TermName { get; init; }
    /// <summary>
    /// Defaults to the UTC time when the record is created, unless the caller sets it.
    /// </summary>
    public DateTimeOffset IssuedDate { get; init; } = DateTimeOffset.UtcNow;
    public string? Signatory1Name { get; init; }
    public string? Signatory1Title { get; init; }
    public bool Signatory1UseElectronicSignature { get; init; }
    public string? Signatory2Name { get; init; }
    public string? Signatory2Title { get; init; }
    public bool Signatory2UseElectronicSignature { get; init; }
    /// <summary>
    /// Falls back to A4 when no size is given.
    /// </summary>
    public CertificatePaperSize PaperSize { get; init; } = CertificatePaperSize.A4;
    public string? PrimaryColor { get; init; }
    public string? SecondaryColor { get; init; }
    public string? CertificateNumber { get; init; }
    public string? VerifyUrl { get; init; }
    public bool IsPreview { get; init; }
}
