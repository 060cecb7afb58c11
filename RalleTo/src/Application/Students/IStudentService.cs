using RalleTo.Application.Common;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Students;

/// <summary>
/// Student records and student-portal billing, payment and assessment history.
/// </summary>
public interface IStudentService
{
    Task<Result<StudentDto>> CreateAsync(Guid schoolId, CreateStudentRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// classId narrows the list to one class; archived students are listed through
    /// GetArchivedAsync.
    /// </summary>
    Task<PagedResult<StudentListItemDto>> GetAllAsync(Guid schoolId, int page = 1, int pageSize = 20, StudentSearchField? searchField = null, string? search = null, Guid? classId = null, CancellationToken cancellationToken = default);
    Task<PagedResult<StudentListItemDto>> GetArchivedAsync(Guid schoolId, int page = 1, int pageSize = 20, StudentSearchField? searchField = null, string? search = null, CancellationToken cancellationToken = default);
    Task<Result<StudentDto>> GetByIdAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Update takes the actor name; Create does not.
    /// </summary>
    Task<Result<StudentDto>> UpdateAsync(Guid schoolId, Guid id, UpdateStudentRequest request, string actor, CancellationToken cancellationToken = default);
    /// <summary>
    /// Bulk delete reports per-item outcomes in a BulkDeleteResult.
    /// </summary>
    Task<BulkDeleteResult> BulkDeleteAsync(Guid schoolId, List<Guid> ids, CancellationToken cancellationToken = default);
    /// <summary>
    /// Suspension is a separate call from Update.
    /// </summary>
    Task<Result<StudentDto>> SuspendAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default);

    /// Student portal: charges (invoices) this student owes, one row per term.
    Task<PagedResult<StudentBillingItemDto>> GetBillingHistoryAsync(Guid schoolId, Guid studentId, int page = 1, int pageSize = 5, Guid? academicYearId = null, Guid? termId = null, CancellationToken cancellationToken = default);
    /// Student portal: bill payments made by this student (same-day payments grouped into one row).
    Task<PagedResult<StudentPaymentHistoryItemDto>> GetPaymentHistoryAsync(Guid schoolId, Guid studentId, int page = 1, int pageSize = 10, Guid? academicYearId = null, Guid? termId = null, CancellationToken cancellationToken = default);
    /// Student portal: totals behind the billing and payment-history numbers, so the
    /// portal headline figures can agree with the paginated lists.
    Task<StudentBillingSummaryDto> GetBillingSummaryAsync(Guid schoolId, Guid studentId, Guid? academicYearId = null, Guid? termId = null, CancellationToken cancellationToken = default);
    /// Student portal: assessment summaries (one per student/term assessment) this student actually scored in.
    Task<PagedResult<StudentAssessmentHistoryItemDto>> GetAssessmentHistoryAsync(Guid schoolId, Guid studentId, int page = 1, int pageSize = 10, Guid? academicYearId = null, Guid? termId = null, CancellationToken cancellationToken = default);
}
