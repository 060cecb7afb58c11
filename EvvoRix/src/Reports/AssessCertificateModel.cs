namespace EvvoRix.Reports;

// The data behind one achievement certificate.
public record AssessCertificateModel
{
    public required string OrganisationName { get; init; }
    public required string SittingTitle { get; init; }
    public required string CandidateName { get; init; }
    /// <summary>
    /// Optional and shown as given; blank values hide the score phrase.
    /// </summary>
    public string? Percent { get; init; }
    public required string Date { get; init; }          // pre-formatted
    public required string Reference { get; init; }     // short id for verification
    public byte[]? Logo { get; init; }
    /// <summary>
    /// Must be exactly seven characters to be applied, otherwise the default colour is used.
    /// </summary>
    public string? AccentColor { get; init; }           // #rrggbb
    public string? VerifyUrl { get; init; }             // tap to verify, e.g. https://certificates.example/verify/<id>
}
