using RalleTo.Application.Common;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Parents;

public interface IParentService
{
    /// <summary>
    /// Every member is scoped by schoolId.
    /// </summary>
    Task<Result<ParentDto>> CreateAsync(Guid schoolId, CreateParentRequest request, string actorName, CancellationToken cancellationToken = default);

    /// <summary>
    /// Issues an OTP for linking a parent by phone number within a school.
    /// </summary>
    Task<ParentLinkOtpResultDto> RequestLinkOtpAsync(Guid schoolId, string phoneNumber, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sends a verification OTP to a parent's new phone number.
    /// </summary>
    Task<Result<ParentLinkOtpResultDto>> RequestPhoneChangeOtpAsync(Guid schoolId, Guid parentId, string newPhoneNumber, CancellationToken cancellationToken = default);

    /// <summary>
    /// Page numbering starts at 1, and page size defaults to 20. Search, searchCategory and source
    /// are all optional filters.
    /// </summary>
    Task<PagedResult<ParentListItemDto>> GetAllAsync(
        Guid schoolId,
        int page = 1,
        int pageSize = 20,
        string? search = null,
        ParentSearchCategory? searchCategory = null,
        ParentSource? source = null,
        CancellationToken cancellationToken = default);
    Task<Result<ParentDto>> GetByIdAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns the updated parent rather than a bare Result, as SetActiveAsync does.
    /// </summary>
    Task<Result<ParentDto>> UpdateAsync(Guid schoolId, Guid id, UpdateParentRequest request, CancellationToken cancellationToken = default);
    Task<Result<ParentDto>> SetActiveAsync(Guid schoolId, Guid id, bool isActive, CancellationToken cancellationToken = default);
}
