/*
 * Contract for the student's side of a sitting. Some calls are addressed by SitRef: info, check,
 * enter and the sitting lookup. Others are addressed by an attempt token string: state, save,
 * event, submit, upload, certificate and result PDFs, and the attempt lookup. The remaining
 * members are addressed by ids and serve staff, payment and public checks. Student calls return
 * SitOutcome wrappers, while the staff submit, paid submit and due-finalizing members return a
 * plain Task.
 */
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Assess;

/// <summary>The student's side of a sitting: info, entry, answering,
/// submission, results and certificates.</summary>
public interface IAssessSitService
{
    Task<SitOutcome<SitInfoDto>> InfoAsync(SitRef sitting,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// CheckAsync makes the IP address optional, while EnterAsync requires it.
    /// </summary>
    Task<SitOutcome<SitCheckResultDto>> CheckAsync(SitRef sitting, SitCheckRequest request,
        string? ipAddress = null, CancellationToken cancellationToken = default);

    Task<SitOutcome<SitEnterResultDto>> EnterAsync(SitRef sitting, SitEnterRequest request,
        string ipAddress, CancellationToken cancellationToken = default);

    /// <summary>
    /// StateAsync and UploadFileAsync take a tabId besides the token.
    /// </summary>
    Task<SitOutcome<SitAttemptDto>> StateAsync(string token, string tabId,
        CancellationToken cancellationToken = default);

    Task<SitOutcome<SitAttemptDto>> SaveAsync(string token, SitSaveAnswersRequest request,
        CancellationToken cancellationToken = default);

    Task<SitOutcome<SitAttemptDto>> EventAsync(string token, SitEventRequest request,
        CancellationToken cancellationToken = default);

    Task<SitOutcome<SitAttemptDto>> SubmitAsync(string token, SitSubmitRequest request,
        CancellationToken cancellationToken = default);

    Task<SitOutcome<SitAttemptDto>> UploadFileAsync(string token, string tabId, Guid questionId,
        Stream content, string fileName, string contentType, long length,
        CancellationToken cancellationToken = default);

    Task<SitOutcome<byte[]>> CertificatePdfAsync(string token,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// CertificateForAsync, ShareCardAsync and VerifyCertificateAsync take ids rather than a token
    /// and return nullable results instead of a SitOutcome.
    /// </summary>
    Task<byte[]?> CertificateForAsync(Guid sittingId, Guid attemptId,
        CancellationToken cancellationToken = default);

    Task<AssessResultShareDto?> ShareCardAsync(Guid attemptId,
        CancellationToken cancellationToken = default);

    Task<AssessCertificateVerifyDto?> VerifyCertificateAsync(Guid attemptId,
        CancellationToken cancellationToken = default);

    Task<SitOutcome<byte[]>> ResultPdfAsync(string token,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Preview is organization-scoped, taking an organization id and a sitting id rather than a
    /// token.
    /// </summary>
    Task<SitOutcome<SitAttemptDto>> PreviewAsync(Guid organizationId, Guid sittingId,
        CancellationToken cancellationToken = default);

    Task StaffSubmitAsync(Guid attemptId, CancellationToken cancellationToken = default);

    Task SubmitPaidAsync(Guid attemptId, CancellationToken cancellationToken = default);

    Task<AssessAttempt?> FindAttemptAsync(string token,
        CancellationToken cancellationToken = default);

    Task<AssessSitting?> FindSittingAsync(SitRef sitting,
        CancellationToken cancellationToken = default);

    Task FinalizeDueAsync(Guid sittingId, CancellationToken cancellationToken = default);
}
