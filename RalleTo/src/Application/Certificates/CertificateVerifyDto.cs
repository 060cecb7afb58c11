namespace RalleTo.Application.Certificates;

/// <summary>
/// Public-safe projection of an approved certificate for the un-authenticated
/// verification page. Carries only what's needed to render the proof.
/// </summary>
public class CertificateVerifyDto
{
    /// <summary>
    /// False only on the shared not-found result, whose other fields keep their defaults.
    /// </summary>
    public bool Found { get; init; }
    public string SchoolName { get; init; } = string.Empty;
    public string StudentName { get; init; } = string.Empty;
    public string Title { get; init; } = string.Empty;
    public string AcademicYear { get; init; } = string.Empty;
    /// <summary>
    /// Already formatted as text, e.g. "05 Mar 2024", so callers don't reformat it.
    /// </summary>
    public string IssuedOn { get; init; } = string.Empty;
    public string CertificateNumber { get; init; } = string.Empty;
    /// <summary>
    /// Null when neither the certificate nor the school has a colour.
    /// </summary>
    public string? BrandColor { get; init; }
}
