/*
 * Creates broadcast alerts and lists them newest first. CreateAsync saves the alert as Pending,
 * posts a platform notification naming the actor and audience, then enqueues a Hangfire job that
 * calls IAlertDispatchService.DispatchAsync with the alert's id, so delivery runs outside the
 * request. The save comes before the notification and the job, which both carry alert.Id.
 */
using Hangfire;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.PlatformNotifications;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Alerts;

public class AlertService : IAlertService
{
    private readonly IApplicationDbContext _db;
    private readonly IPlatformNotifier _notifier;
    private readonly IBackgroundJobClient _backgroundJobs;

    public AlertService(IApplicationDbContext db, IPlatformNotifier notifier, IBackgroundJobClient backgroundJobs)
    {
        _db = db;
        _notifier = notifier;
        _backgroundJobs = backgroundJobs;
    }

    public async Task<AlertDto> CreateAsync(CreateAlertRequest request, string actorName, CancellationToken cancellationToken = default)
    {
        // A blank or whitespace-only title is stored as null; otherwise it is trimmed, e.g. "
        // Snow day " becomes "Snow day".
        var title = string.IsNullOrWhiteSpace(request.Title) ? null : request.Title.Trim();

        var alert = new Alert
        {
            Title = title,
            Message = request.Message.Trim(),
            TargetType = request.TargetType,
            SendPush = request.SendPush,
            SendSms = request.SendSms,
            SendEmail = request.SendEmail,
            DispatchStatus = Domain.Enums.AlertDispatchStatus.Pending
        };

        _db.Alerts.Add(alert);
        await _db.SaveChangesAsync(cancellationToken);

        // If this throws, the job below is never enqueued, while the alert stays saved as Pending.
        await _notifier.NotifyAsync(
            kind: "alert.sent",
            title: $"{actorName} broadcast an alert to {AudienceLabel(alert.TargetType)}",
            message: alert.Message,
            relatedEntityId: alert.Id,
            cancellationToken: cancellationToken);

        // The token is passed as default because Hangfire substitutes its own job token when the
        // job runs later.
        _backgroundJobs.Enqueue<IAlertDispatchService>(dispatch => dispatch.DispatchAsync(alert.Id, default));

        // Returned at once, while DispatchStatus is still Pending.
        return ToDto(alert);
    }

    public async Task<PagedResult<AlertDto>> GetAllAsync(int page, int pageSize, CancellationToken cancellationToken = default)
    {
        // Page 0 with pageSize 500 becomes page 1 with size 100, so nothing is skipped.
        page = Math.Max(page, 1);
        pageSize = Math.Clamp(pageSize, 1, 100);

        var query = _db.Alerts.OrderByDescending(a => a.CreatedAt);

        // Counted before paging so TotalCount covers every alert, not just this page.
        var totalCount = await query.CountAsync(cancellationToken);

        // Page 3 with size 20 skips 40 rows; projecting here reads only the DTO's columns.
        var items = await query
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .Select(a => new AlertDto
            {
                Id = a.Id,
                Title = a.Title,
                Message = a.Message,
                TargetType = a.TargetType,
                SendPush = a.SendPush,
                SendSms = a.SendSms,
                SendEmail = a.SendEmail,
                RecipientCount = a.RecipientCount,
                DispatchStatus = a.DispatchStatus,
                SentAt = a.SentAt,
                CreatedAt = a.CreatedAt
            })
            .ToListAsync(cancellationToken);

        return new PagedResult<AlertDto>
        {
            Items = items,
            Page = page,
            PageSize = pageSize,
            TotalCount = totalCount
        };
    }

    /// <summary>
    /// Parent and SchoolAdmin get plural labels; any other value falls back to the enum name.
    /// </summary>
    private static string AudienceLabel(Domain.Enums.AlertTargetType targetType) => targetType switch
    {
        Domain.Enums.AlertTargetType.Parent => "parents",
        Domain.Enums.AlertTargetType.SchoolAdmin => "school admins",
        _ => targetType.ToString()
    };

    private static AlertDto ToDto(Alert alert) => new()
    {
        Id = alert.Id,
        Title = alert.Title,
        Message = alert.Message,
        TargetType = alert.TargetType,
        SendPush = alert.SendPush,
        SendSms = alert.SendSms,
        SendEmail = alert.SendEmail,
        RecipientCount = alert.RecipientCount,
        DispatchStatus = alert.DispatchStatus,
        SentAt = alert.SentAt,
        CreatedAt = alert.CreatedAt
    };
}
