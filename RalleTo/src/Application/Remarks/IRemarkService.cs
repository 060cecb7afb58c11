/*
 * Manages remarks within one school: reading a roster for a query, saving remark edits, and five
 * status actions (submit, approve, unapprove, close, return) that each take a RemarkActionRequest
 * and an actor. Every method is scoped by schoolId, and saving plus all actions return a
 * Result<int>.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.Remarks;

public interface IRemarkService
{
    Task<Result<RemarkRosterResult>> GetRosterAsync(Guid schoolId, RemarkRosterQuery query, CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike the five action methods, saving takes no actor argument.
    /// </summary>
    Task<Result<int>> SaveRemarksAsync(Guid schoolId, SaveRemarksRequest request, CancellationToken cancellationToken = default);
    Task<Result<int>> SubmitAsync(Guid schoolId, RemarkActionRequest request, string actor, CancellationToken cancellationToken = default);
    Task<Result<int>> ApproveAsync(Guid schoolId, RemarkActionRequest request, string actor, CancellationToken cancellationToken = default);
    Task<Result<int>> UnapproveAsync(Guid schoolId, RemarkActionRequest request, string actor, CancellationToken cancellationToken = default);
    Task<Result<int>> CloseAsync(Guid schoolId, RemarkActionRequest request, string actor, CancellationToken cancellationToken = default);
    Task<Result<int>> ReturnAsync(Guid schoolId, RemarkActionRequest request, string actor, CancellationToken cancellationToken = default);
}
