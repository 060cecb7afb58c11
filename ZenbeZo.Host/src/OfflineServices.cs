using EvvoRix.AI;
using EvvoRix.Email;
using EvvoRix.Push;
using EvvoRix.Sms;
using EvvoRix.WhatsApp;
using RalleTo.Application.Activity;
using RalleTo.Application.AI;
using RalleTo.Application.Announcements;
using RalleTo.Application.Common;
using RalleTo.Application.PushNotifications;
using RalleTo.Domain.Enums;

namespace ZenbeZo.Host;

// The online portal's messaging, push, live-update and AI services, as this offline edition has
// them: nothing leaves this computer. Each one answers as "not sent" or "nothing there".

/// <summary>There is no browser push channel here: the desktop asks when it wants to know.</summary>
internal sealed class NoNotificationBroadcaster : INotificationBroadcaster
{
    /// <summary>
    /// Every notification completes at once; nothing is queued.
    /// </summary>
    public Task NotifySchoolAsync(Guid schoolId, CancellationToken cancellationToken = default) => Task.CompletedTask;
    public Task NotifyAllSchoolsAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;
    public Task NotifyPlatformAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;
    public Task NotifyStudentsAsync(IEnumerable<Guid> studentIds, CancellationToken cancellationToken = default) => Task.CompletedTask;
    public Task NotifyActiveUsersAsync(int count, CancellationToken cancellationToken = default) => Task.CompletedTask;
    public Task NotifySmsBalanceAsync(Guid schoolId, int balance, CancellationToken cancellationToken = default) => Task.CompletedTask;
}

internal sealed class OfflineSms(ILogger<OfflineSms> logger) : ISmsService
{
    /// <summary>Nothing is sent, and the caller is told so.</summary>
    public Task<bool> SendSMSAsync(List<string> phone, string message, CancellationToken cancellationToken = default)
    {
        // Only the number count is logged, never the numbers or the message text.
        logger.LogInformation("ZenbeZo works offline: an SMS to {Count} number(s) was not sent.", phone.Count);
        // False tells the caller nothing was sent.
        return Task.FromResult(false);
    }

    /// <summary>
    /// The balance is zero rather than null.
    /// </summary>
    public Task<int?> GetBalanceAsync(CancellationToken cancellationToken = default) => Task.FromResult<int?>(0);
}

internal sealed class OfflineEmail(ILogger<OfflineEmail> logger) : IEmailSender
{
    public Task SendAsync(string toEmail, string toName, string subject, string htmlBody, CancellationToken cancellationToken = default,
        IReadOnlyList<EmailAttachment>? attachments = null)
    {
        // Only the subject is logged; the call completes as if sent, so callers see no failure.
        logger.LogInformation("ZenbeZo works offline: the email \"{Subject}\" was not sent.", subject);
        return Task.CompletedTask;
    }
}

/// <summary>
/// An empty list means no token is reported invalid.
/// </summary>
internal sealed class OfflinePush : IPushSender
{
    /// <summary>No token is reported as gone, so none is pruned.</summary>
    public Task<IReadOnlyList<string>> SendAsync(IReadOnlyCollection<string> tokens, string type,
        IReadOnlyDictionary<string, string>? data, CancellationToken cancellationToken = default) =>
        Task.FromResult<IReadOnlyList<string>>([]);
}

internal sealed class NoActivityPush : IActivityPushService
{
    public Task PushAsync(Guid activityLogId, CancellationToken cancellationToken = default) => Task.CompletedTask;
}

/// <summary>No phone registers for push with this computer.</summary>
internal sealed class NoPushDevices : IPushDeviceService
{
    /// <summary>
    /// One finished task is shared by every lookup, since the empty list it holds is never changed
    /// here.
    /// </summary>
    private static readonly Task<IReadOnlyList<string>> None = Task.FromResult<IReadOnlyList<string>>([]);

    /// <summary>
    /// A new exception each time, so no stack trace is shared between throws.
    /// </summary>
    private static NotSupportedException Never() => new("ZenbeZo has no phone app to register.");

    /// <summary>
    /// Registration throws when called, not as a faulted task, because the method is not async;
    /// deactivation below reports success instead, as there is nothing to remove.
    /// </summary>
    public Task<PushDeviceDto> RegisterForSchoolUserAsync(Guid schoolUserId, RegisterPushDeviceRequest request, CancellationToken cancellationToken = default) => throw Never();
    public Task<PushDeviceDto> RegisterForParentAsync(Guid parentId, RegisterPushDeviceRequest request, CancellationToken cancellationToken = default) => throw Never();
    public Task<Result> DeactivateForSchoolUserAsync(Guid schoolUserId, Guid deviceId, CancellationToken cancellationToken = default) => Task.FromResult(Result.Success());
    public Task<Result> DeactivateForParentAsync(Guid parentId, Guid deviceId, CancellationToken cancellationToken = default) => Task.FromResult(Result.Success());
    public Task DeactivateByTokenForSchoolUserAsync(Guid schoolUserId, string fcmToken, CancellationToken cancellationToken = default) => Task.CompletedTask;
    public Task DeactivateByTokenForParentAsync(Guid parentId, string fcmToken, CancellationToken cancellationToken = default) => Task.CompletedTask;
    public Task DeactivateAllForSchoolUserAsync(Guid schoolUserId, CancellationToken cancellationToken = default) => Task.CompletedTask;
    public Task<IReadOnlyList<string>> GetActiveTokensForSchoolAsync(Guid schoolId, string permission, CancellationToken cancellationToken = default) => None;
    public Task<IReadOnlyList<string>> GetActiveTokensForSchoolUserAsync(Guid schoolUserId, CancellationToken cancellationToken = default) => None;
    public Task<IReadOnlyList<string>> GetActiveTokensForAllSchoolsAsync(string? permission = null, CancellationToken cancellationToken = default) => None;
    public Task<IReadOnlyList<string>> GetActiveTokensForParentsOfStudentsAsync(IEnumerable<Guid> studentIds, CancellationToken cancellationToken = default) => None;
    public Task<IReadOnlyList<string>> GetActiveTokensForAllParentsAsync(CancellationToken cancellationToken = default) => None;
    public Task DeactivateTokensAsync(IReadOnlyCollection<string> tokens, CancellationToken cancellationToken = default) => Task.CompletedTask;
}

/// <summary>Announcements go to parents through the online portal, which this edition does not have.</summary>
internal sealed class NoPortalAnnouncements : IAnnouncementService
{
    /// <summary>
    /// Failure message for every call that would create or change an announcement.
    /// </summary>
    private const string Online = "Announcements to parents are part of the online Renvovex, not ZenbeZo.";

    public Task<PagedResult<AnnouncementDto>> GetAllAsync(Guid schoolId, AnnouncementQuery query, CancellationToken cancellationToken = default) =>
        Task.FromResult(new PagedResult<AnnouncementDto>());
    public Task<Result<AnnouncementDto>> CreateAsync(Guid schoolId, CreateAnnouncementRequest request, string? actor, CancellationToken cancellationToken = default) =>
        Task.FromResult(Result<AnnouncementDto>.Failure(Online));
    public Task<Result<AnnouncementDto>> SetStatusAsync(Guid schoolId, Guid announcementId, SetAnnouncementStatusRequest request, string? actor, CancellationToken cancellationToken = default) =>
        Task.FromResult(Result<AnnouncementDto>.Failure(Online));
    /// <summary>
    /// System announcements are dropped without error, unlike CreateAsync, which fails, so
    /// automatic callers carry on.
    /// </summary>
    public Task CreateSystemAnnouncementAsync(Guid schoolId, string title, string body, List<Guid> studentIds, bool sendSms, CancellationToken cancellationToken = default) =>
        Task.CompletedTask;
    public Task<List<ParentAnnouncementDto>> GetForStudentAsync(Guid schoolId, Guid studentId, Guid parentId, CancellationToken cancellationToken = default) =>
        Task.FromResult(new List<ParentAnnouncementDto>());
    /// <summary>
    /// Page and page size are echoed back so paging stays consistent with what was asked.
    /// </summary>
    public Task<PagedResult<ParentAnnouncementDto>> GetForStudentPagedAsync(Guid schoolId, Guid studentId, Guid parentId, int page, int pageSize,
        AnnouncementCategory? category = null, CancellationToken cancellationToken = default) =>
        Task.FromResult(new PagedResult<ParentAnnouncementDto> { Page = page, PageSize = pageSize });
    public Task<int> GetUnreadCountForStudentAsync(Guid schoolId, Guid studentId, Guid parentId, CancellationToken cancellationToken = default) =>
        Task.FromResult(0);
    public Task MarkAnnouncementsReadAsync(Guid schoolId, Guid studentId, Guid parentId, List<Guid> announcementIds, CancellationToken cancellationToken = default) =>
        Task.CompletedTask;
    public Task MarkAllAnnouncementsReadAsync(Guid schoolId, Guid studentId, Guid parentId, CancellationToken cancellationToken = default) =>
        Task.CompletedTask;
    public Task<AnnouncementRecipientCountDto> GetRecipientCountAsync(Guid schoolId, AnnouncementRecipientCountQuery query, CancellationToken cancellationToken = default) =>
        Task.FromResult(new AnnouncementRecipientCountDto());
    public Task<Result<DraftAnnouncementDto>> DraftAsync(Guid schoolId, DraftAnnouncementRequest request, string? actor, CancellationToken cancellationToken = default) =>
        Task.FromResult(Result<DraftAnnouncementDto>.Failure(Online));
}

internal sealed class OfflineWhatsApp : IWhatsAppService
{
    /// <summary>
    /// False tells the caller the message was not sent.
    /// </summary>
    public Task<bool> SendTextAsync(string toE164, string body, CancellationToken cancellationToken = default) => Task.FromResult(false);
    public Task<bool> SendTemplateAsync(string toE164, string templateName, string languageCode, IReadOnlyList<string> bodyParameters,
        CancellationToken cancellationToken = default) => Task.FromResult(false);
    public Task MarkAsReadAsync(string messageId, CancellationToken cancellationToken = default) => Task.CompletedTask;

    /// <summary>No webhook reaches this computer, so none is genuine.</summary>
    public bool VerifyWebhookSignature(string rawBody, string signatureHeader) => false;
}

internal sealed class OfflineAi : IAiCompletionClient
{
    /// <summary>
    /// Every call gets this same finished outcome carrying the message for the user.
    /// </summary>
    private static readonly Task<AiCompletionOutcome> Offline =
        Task.FromResult(new AiCompletionOutcome(false, null, "Drafting with AI needs the internet. ZenbeZo works offline, so write this one yourself."));

    public Task<AiCompletionOutcome> CompleteAsync(string model, string systemPrompt, string userPrompt, CancellationToken cancellationToken = default) => Offline;
    public Task<AiCompletionOutcome> CompleteChatAsync(string model, string systemPrompt, IReadOnlyList<AiChatMessage> messages, CancellationToken cancellationToken = default) => Offline;
    /// <summary>
    /// onText is never called, so a streaming caller receives no text.
    /// </summary>
    public Task<AiCompletionOutcome> StreamAsync(string model, string systemPrompt, string userPrompt, int maxTokens, Func<string, Task> onText,
        CancellationToken cancellationToken = default) => Offline;
}

/// <summary>There is no shared AI budget to protect here; <see cref="OfflineAi"/> answers every call.</summary>
internal sealed class OfflineAiRateLimiter : IAiRateLimiter
{
    /// <summary>
    /// Always grants, since OfflineAi makes no outside call to budget.
    /// </summary>
    public Task<bool> TryAcquireAsync(CancellationToken cancellationToken = default) => Task.FromResult(true);
}
