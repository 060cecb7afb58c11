using RalleTo.Application.Common;

namespace RalleTo.Application.Payments;

/// <summary>
/// The school side creates requests, and they wait as pending until a platform admin runs
/// ExecuteRequestAsync. GetPendingOutgoingMinorAsync sums those still-pending requests as a long in
/// minor units. Each transfer line is then finalized from its callback by Paystack reference.
/// Payroll requests cover a whole run unless onlyLineIds narrows them.
/// </summary>
public interface ISchoolTransferService
{
    /// <summary>
    /// The school-side wallet withdrawal request.
    /// </summary>
    Task<Result<SchoolTransferRequestDto>> CreateWalletWithdrawalRequestAsync(Guid schoolId, CreateWalletWithdrawalRequest request, string? actor, CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates a payroll disbursement request for a run's lines — or only
    /// <paramref name="onlyLineIds"/> when given.
    /// </summary>
    Task<Result<SchoolTransferRequestDto>> CreatePayrollDisbursementRequestAsync(Guid schoolId, Guid payrollRunId, string? actor, IReadOnlyCollection<Guid>? onlyLineIds = null, CancellationToken cancellationToken = default);

    /// <summary>All of this school's own requests, paginated.</summary>
    Task<PagedResult<SchoolTransferRequestDto>> GetSchoolRequestsAsync(Guid schoolId, int page, int pageSize, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sum of this school's own requests still pending payout.
    /// </summary>
    Task<long> GetPendingOutgoingMinorAsync(Guid schoolId, CancellationToken cancellationToken = default);

    /// <summary>Platform-admin approval queue.</summary>
    Task<PagedResult<SchoolTransferRequestDto>> GetPendingRequestsAsync(int page, int pageSize, CancellationToken cancellationToken = default);

    /// <summary>Single request with its details — the platform-admin path.</summary>
    Task<Result<SchoolTransferRequestDetailDto>> GetRequestDetailAsync(Guid requestId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Executes a pending request on a platform admin's approval.
    /// </summary>
    Task<Result<SchoolTransferRequestDto>> ExecuteRequestAsync(Guid requestId, string? platformAdminActor, string? executionNote, CancellationToken cancellationToken = default);

    /// <summary>
    /// Finalizes one transfer line from its callback.
    /// </summary>
    Task FinalizeTransferLineAsync(string paystackReference, bool success, string? failureReason, CancellationToken cancellationToken = default);
}
