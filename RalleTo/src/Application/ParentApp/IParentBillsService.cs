using RalleTo.Application.Common;

namespace RalleTo.Application.ParentApp;

/// <summary>
/// Every member takes both parentId and studentId, so the request is tied to one parent's own
/// child.
/// </summary>
public interface IParentBillsService
{
    /// <summary>
    /// Paging defaults to page 1 with 10 entries.
    /// </summary>
    Task<Result<ParentBillingDto>> GetBillingAsync(Guid parentId, Guid studentId, int page = 1, int pageSize = 10,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The current invoice as PDF, authorised against the parent's own child.
    /// </summary>
    Task<Result<FileDownloadDto>> GenerateAsync(Guid parentId, Guid studentId, CancellationToken cancellationToken = default);

    /// <summary>
    /// A receipt for one payment as PDF, authorised against the parent's own child.
    /// </summary>
    Task<Result<FileDownloadDto>> GenerateReceiptAsync(Guid parentId, Guid studentId, Guid paymentId,
        CancellationToken cancellationToken = default);
}
