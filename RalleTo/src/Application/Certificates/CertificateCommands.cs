/*
 * Immutable request and result records for certificate actions: an all-optional preview request, a
 * return request that must carry a reason, and a bulk approval request with its count result.
 */
namespace RalleTo.Application.Certificates;

public record CertificatePreviewRequest
{
    /// <summary>
    /// Unset fields stay null, and the two signature flags default to false.
    /// </summary>
    public Guid?   StudentId                  { get; init; }
    public string? Type                       { get; init; }
    public string? Title                      { get; init; }
    public string? AchievementText            { get; init; }
    public Guid?   AcademicYearId             { get; init; }
    public Guid?   TermId                     { get; init; }
    public string? PaperSize                  { get; init; }
    public string? PrimaryColor               { get; init; }
    public string? SecondaryColor             { get; init; }
    public string? Signatory1Name             { get; init; }
    public string? Signatory1Title            { get; init; }
    public bool    Signatory1UseElectronicSignature { get; init; }
    public string? Signatory2Name             { get; init; }
    public string? Signatory2Title            { get; init; }
    public bool    Signatory2UseElectronicSignature { get; init; }
}

public record CertificateReturnRequest
{
    /// <summary>
    /// `required` forces every initializer to set Reason, though an empty string still passes.
    /// </summary>
    public required string Reason { get; init; }
}

public record CertificateBulkApproveRequest
{
    /// <summary>
    /// Starts as an empty list, so an unset request holds no ids rather than null.
    /// </summary>
    public List<Guid> CertificateIds { get; init; } = [];
}

public record BulkApproveResult
{
    public int Approved { get; init; }
}
