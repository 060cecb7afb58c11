using RalleTo.Application.Common;

namespace RalleTo.Application.Assess;

/// <summary>
/// The organiser's money reports and activity record.
/// </summary>
public interface IAssessPaymentReportService
{
    /// <summary>A page of the organisation's payments.</summary>
    Task<AssessOrgPaymentsPageDto> ListAsync(
        Guid organizationId,
        AssessPaymentReportQuery query,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The receipt PDF for one payment, with its file name; null when there is none.
    /// </summary>
    Task<(byte[] Content, string FileName)?> ReceiptPdfAsync(
        Guid organizationId,
        Guid paymentId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// A page of the organisation's own record of what its people did in it.
    /// </summary>
    Task<AssessAuditPageDto> ActivityAsync(
        Guid organizationId,
        int page,
        int pageSize,
        CancellationToken cancellationToken = default);
}
