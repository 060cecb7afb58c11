/*
 * Contract for fee payments in a school: recording a payment under an actor, listing by bill or by
 * query, a single lookup and receipt generation.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.FeePayments;

public interface IFeePaymentService
{
    Task<Result<FeePaymentDto>> RecordAsync(Guid schoolId, RecordPaymentRequest request, string actor, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns the payments of one bill as a read-only list inside a Result.
    /// </summary>
    Task<Result<IReadOnlyList<FeePaymentDto>>> GetForBillAsync(Guid schoolId, Guid billId, CancellationToken cancellationToken = default);
    Task<Result<FeePaymentDto>> GetByIdAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default);
    Task<PagedResult<FeePaymentDto>> GetAllAsync(Guid schoolId, FeePaymentQuery query, CancellationToken cancellationToken = default);
    /// <summary>
    /// Builds a receipt file for one payment, identified by the payment id.
    /// </summary>
    Task<Result<RalleTo.Application.Common.FileDownloadDto>> GenerateReceiptAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default);
}
