/*
 * Records one school's Hubtel account submission. Three uploaded documents (school certificate,
 * GRA certificate and logo) are each held as a URL, content type and file name. The submission
 * also holds team contact details, the submitting actor and time, and a Status. The API key,
 * merchant and disbursement fields stay null until they are set separately from submission. The
 * review fields record who reviewed it and when, with RejectedReason holding any rejection text.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

public class SchoolHubtelAccount : BaseEntity
{
    public Guid SchoolId { get; set; }
    public School School { get; set; } = null!;

    public HubtelAccountStatus Status { get; set; }

    public required string SchoolCertificateFileUrl { get; set; }
    public required string SchoolCertificateContentType { get; set; }
    public required string SchoolCertificateFileName { get; set; }

    public required string GraCertificateFileUrl { get; set; }
    public required string GraCertificateContentType { get; set; }
    public required string GraCertificateFileName { get; set; }

    public required string LogoFileUrl { get; set; }
    // Kept for audit/display of the submitted file.
    public required string LogoContentType { get; set; }
    public required string LogoFileName { get; set; }

    public required string HubtelTeamEmail { get; set; }
    public required string HubtelTeamPhone { get; set; }

    public string? ApiKey { get; set; }
    public string? MerchantAccount { get; set; }
    public string? DisbursementAccountNumber { get; set; }
    /// <summary>
    /// Only an encrypted form of the API secret is held here, unlike ApiKey.
    /// </summary>
    public string? EncryptedApiSecret { get; set; }

    /// <summary>
    /// Defaults to the UTC time the object is constructed unless a value is assigned.
    /// </summary>
    public DateTimeOffset SubmittedAt { get; set; } = DateTimeOffset.UtcNow;
    public required string SubmittedByActor { get; set; }

    public string? RejectedReason { get; set; }

    public DateTimeOffset? ReviewedAt { get; set; }
    public string? ReviewedByActor { get; set; }
}
