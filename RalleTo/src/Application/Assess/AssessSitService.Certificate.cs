/*
 * Builds a PDF certificate for one attempt, or returns null when the attempt is missing, voided,
 * belongs to another sitting or does not qualify. The attempt is read without change tracking,
 * together with its sitting and organisation, and the organisation's logo is added when allowed.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Domain.Entities;
using EvvoRix.Reports;

namespace RalleTo.Application.Assess;

public partial class AssessSitService : IAssessSitService
{
    public async Task<byte[]?> CertificateForAsync(Guid sittingId, Guid attemptId, CancellationToken cancellationToken = default)
    {
        var attempt = await _db.AssessAttempts.AsNoTracking()
            .Include(a => a.Sitting).ThenInclude(s => s.Organization)
            .FirstOrDefaultAsync(a => a.Id == attemptId && a.SittingId == sittingId && !a.IsVoided, cancellationToken);
        if (attempt == null || !QualifiesForCertificate(attempt.Sitting, attempt)) return null;
        var org = attempt.Sitting.Organization;
        byte[]? logo = null;
        // The logo is downloaded only when a file store exists, the logo address is non-blank and
        // the organisation's entitlements allow a logo; the entitlement lookup runs only after the
        // first two checks pass.
        if (_files != null && !string.IsNullOrWhiteSpace(org.LogoUrl)
            && (await AssessEntitlements.ForAsync(_db, org.Id, cancellationToken)).Logo)
            logo = await _files.DownloadAsync(org.LogoUrl, cancellationToken);
        // Reference takes the first eight hex digits of the attempt id in uppercase, e.g.
        // "AS-1A2B3C4D". Date falls back to the current UTC time when the attempt has no
        // submission time.
        return AssessCertificatePdfBuilder.Build(new AssessCertificateModel
        {
            OrganisationName = org.Name,
            SittingTitle = attempt.Sitting.Title,
            CandidateName = string.IsNullOrWhiteSpace(attempt.Name) ? "The candidate" : attempt.Name,
            Percent = $"{Math.Round(attempt.Score / attempt.MaxScore * 100, 1):0.#}%",
            Date = (attempt.SubmittedAt ?? DateTimeOffset.UtcNow).ToString("dd MMM yyyy"),
            Reference = "AS-" + attempt.Id.ToString("N")[..8].ToUpperInvariant(),
            Logo = logo,
            AccentColor = await BrandColorAsync(org, cancellationToken),
            VerifyUrl = VerifyUrl(attempt.Id),
        });
    }
}
