using RalleTo.Application.Common;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Announcements;

/// <summary>School-owner API for creating, browsing and managing announcements.</summary>
public interface IAnnouncementService
{
    /// <summary>Paged list of announcements for the school.</summary>
    Task<PagedResult<AnnouncementDto>> GetAllAsync(Guid schoolId, AnnouncementQuery query,
        CancellationToken cancellationToken = default);

    /// <summary>Creates an announcement.</summary>
    Task<Result<AnnouncementDto>> CreateAsync(Guid schoolId, CreateAnnouncementRequest request, string? actor,
        CancellationToken cancellationToken = default);

    /// <summary>Archives or unarchives an announcement.</summary>
    Task<Result<AnnouncementDto>> SetStatusAsync(Guid schoolId, Guid announcementId, SetAnnouncementStatusRequest request,
        string? actor, CancellationToken cancellationToken = default);

    /// <summary>
    /// Composes and sends a system announcement to an explicit list of student
    /// ids, optionally also by SMS. Independent of <see cref="CreateAsync"/>.
    /// </summary>
    Task CreateSystemAnnouncementAsync(Guid schoolId, string title, string body, List<Guid> studentIds, bool sendSms,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The parent's bell list for one learner: the announcements delivered to
    /// this (parent, student).
    /// </summary>
    Task<List<ParentAnnouncementDto>> GetForStudentAsync(Guid schoolId, Guid studentId, Guid parentId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The bell list page for one learner, same eligibility as
    /// <see cref="GetForStudentAsync"/>, with an optional category filter.
    /// </summary>
    Task<PagedResult<ParentAnnouncementDto>> GetForStudentPagedAsync(Guid schoolId, Guid studentId, Guid parentId,
        int page, int pageSize, AnnouncementCategory? category = null, CancellationToken cancellationToken = default);

    /// <summary>How many announcements the parent has not yet read for the learner - the bell badge.</summary>
    Task<int> GetUnreadCountForStudentAsync(Guid schoolId, Guid studentId, Guid parentId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Marks the listed announcements as read for one (parent, learner).
    /// </summary>
    Task MarkAnnouncementsReadAsync(Guid schoolId, Guid studentId, Guid parentId, List<Guid> announcementIds,
        CancellationToken cancellationToken = default);

    /// <summary>Marks every delivered, unread announcement read for one (parent, learner).</summary>
    Task MarkAllAnnouncementsReadAsync(Guid schoolId, Guid studentId, Guid parentId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Recipient-count preview for the dashboard's Recipients step. Read-only.
    /// </summary>
    Task<AnnouncementRecipientCountDto> GetRecipientCountAsync(Guid schoolId, AnnouncementRecipientCountQuery query,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// "Polish with AI" for the dashboard composer: rewrites a draft's
    /// title/body. Never sends, never persists - returns the polished pair only.
    /// </summary>
    Task<Result<DraftAnnouncementDto>> DraftAsync(Guid schoolId, DraftAnnouncementRequest request, string? actor,
        CancellationToken cancellationToken = default);
}
