/*
 * Declares student bill generation, listing, per-bill changes and fee audit reads. Each
 * bill-changing call takes a request and an actor string and returns the bill in a Result. The
 * audit trail can be read per bill, per audit entry, or school-wide as a paged list.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.StudentBills;

public interface IStudentBillService
{
    /// <summary>
    /// Here the school id is nullable, unlike in every other member, and the call returns a count
    /// rather than DTOs.
    /// </summary>
    Task<int> GenerateBillsAsync(Guid? schoolId, string actor, CancellationToken cancellationToken = default);
    Task<PagedResult<StudentBillListItemDto>> GetAllAsync(Guid schoolId, StudentBillQuery query, CancellationToken cancellationToken = default);
    Task<Result<StudentBillDto>> GetByIdAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default);
    Task<Result<StudentBillDto>> ExcludeAsync(Guid schoolId, Guid id, ExcludeBillRequest request, string actor, CancellationToken cancellationToken = default);
    Task<Result<StudentBillDto>> CancelAsync(Guid schoolId, Guid id, CancelBillRequest request, string actor, CancellationToken cancellationToken = default);
    Task<Result<StudentBillDto>> UpdateAmountAsync(Guid schoolId, Guid id, UpdateBillAmountRequest request, string actor, CancellationToken cancellationToken = default);
    Task<Result<IReadOnlyList<FeeAuditLogDto>>> GetAuditAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default);
    Task<Result<FeeAuditLogDto>> GetAuditByIdAsync(Guid schoolId, Guid auditId, CancellationToken cancellationToken = default);
    Task<PagedResult<FeeAuditLogDto>> GetGeneralAuditAsync(Guid schoolId, GeneralAuditQuery query, CancellationToken cancellationToken = default);
}
