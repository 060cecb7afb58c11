/*
 * Declares the certificate workflow: a type catalog, single and bulk creation, batch submission,
 * update, approval, return, history, downloads, previews and a per-student zip. School-side calls
 * are keyed by a school id, and the ones that change state also take an actor string. Parent-side
 * calls take parent and student ids instead of a school id. Most results come wrapped in Result;
 * GetTypeCatalog and PreviewAsync return plain data.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.Certificates;

public interface ICertificateService
{
    List<CertificateTypeOption> GetTypeCatalog();
    Task<Result<CertificateDto>> CreateAsync(Guid schoolId, CreateCertificateRequest request, string actor, CancellationToken cancellationToken = default);
    /// <summary>
    /// Bulk creation reports through a single BulkCreateResult; SubmitBatchAsync then works on a
    /// batch id and yields an integer inside its Result.
    /// </summary>
    Task<Result<BulkCreateResult>> CreateBulkAsync(Guid schoolId, BulkCreateCertificateRequest request, string actor, CancellationToken cancellationToken = default);
    Task<Result<int>> SubmitBatchAsync(Guid schoolId, Guid batchId, string actor, CancellationToken cancellationToken = default);
    Task<Result<CertificateDto>> UpdateAsync(Guid schoolId, Guid certificateId, UpdateCertificateRequest request, string actor, CancellationToken cancellationToken = default);
    Task<Result<CertificateDto>> ApproveAsync(Guid schoolId, Guid certificateId, string actor, CancellationToken cancellationToken = default);
    /// <summary>
    /// Approving many ids gives one BulkApproveResult for the whole list rather than one Result per
    /// certificate.
    /// </summary>
    Task<Result<BulkApproveResult>> ApproveManyAsync(Guid schoolId, List<Guid> certificateIds, string actor, CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike approval, returning a certificate needs a reason string as well as the actor.
    /// </summary>
    Task<Result<CertificateDto>> ReturnAsync(Guid schoolId, Guid certificateId, string reason, string actor, CancellationToken cancellationToken = default);
    Task<Result<PagedResult<CertificateDto>>> GetHistoryAsync(Guid schoolId, CertificateHistoryQuery query, CancellationToken cancellationToken = default);
    Task<Result<CertificateDto>> GetByIdAsync(Guid schoolId, Guid certificateId, CancellationToken cancellationToken = default);
    Task<Result<FileDownloadDto>> GetDownloadUrlAsync(Guid schoolId, Guid certificateId, CancellationToken cancellationToken = default);
    /// <summary>
    /// PreviewAsync builds from a request instead of a stored certificate, and its bytes carry no
    /// Result wrapper, unlike PreviewByIdAsync.
    /// </summary>
    Task<byte[]> PreviewAsync(Guid schoolId, CertificatePreviewRequest request, CancellationToken cancellationToken = default);
    Task<Result<byte[]>> PreviewByIdAsync(Guid schoolId, Guid certificateId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Parent history pages with plain page and pageSize integers, not a query object.
    /// </summary>
    Task<Result<PagedResult<CertificateDto>>> GetParentHistoryAsync(Guid parentId, Guid studentId, int page, int pageSize, CancellationToken cancellationToken = default);
    Task<Result<FileDownloadDto>> GetParentDownloadUrlAsync(Guid parentId, Guid studentId, Guid certificateId, CancellationToken cancellationToken = default);
    Task<Result<CertificateZipDto>> DownloadStudentCertificatesZipAsync(Guid schoolId, Guid studentId, CancellationToken cancellationToken = default);
}
