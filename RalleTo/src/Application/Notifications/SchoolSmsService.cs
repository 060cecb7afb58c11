using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Common;
using EvvoRix.Sms;

namespace RalleTo.Application.Notifications;

/// <summary>
/// Sends a school SMS against the school's SMS balance: one credit is taken before sending and
/// the send is skipped when the school has no credit left.
/// </summary>
/// <remarks>
/// The SQL-level decrement only fires when the balance is positive, so it also serves as the
/// credit check. If the send fails the credit is given back. After a successful send the new
/// balance is broadcast and the message is logged as billed to the school.
/// </remarks>
public class SchoolSmsService : ISchoolSmsService
{
    private readonly IApplicationDbContext _db;
    private readonly ISmsService _sms;
    private readonly ILogger<SchoolSmsService> _logger;
    private readonly INotificationBroadcaster _notifications;
    private readonly ISmsLogService _smsLog;

    public SchoolSmsService(IApplicationDbContext db, ISmsService sms, ILogger<SchoolSmsService> logger, INotificationBroadcaster notifications, ISmsLogService smsLog)
    {
        _db = db;
        _sms = sms;
        _logger = logger;
        _notifications = notifications;
        _smsLog = smsLog;
    }

    public async Task<bool> SendAsync(
        Guid schoolId,
        string phone,
        string message,
        string messageType = "General",
        CancellationToken cancellationToken = default)
    {
        // Single conditional UPDATE both checks and takes the credit, so two concurrent sends with
        // a balance of 1 cannot both pass; one gets affected = 0.
        var affected = await _db.Schools
            .Where(s => s.Id == schoolId && s.SchoolSMSBalance > 0)
            .ExecuteUpdateAsync(setters => setters.SetProperty(s => s.SchoolSMSBalance, s => s.SchoolSMSBalance - 1), cancellationToken);

        // Zero rows means either no credit or no such school; the extra lookup only decides
        // whether to warn, and an unknown school returns false silently.
        if (affected == 0)
        {
            var exists = await _db.Schools.AnyAsync(s => s.Id == schoolId, cancellationToken);
            if (exists)
                _logger.LogWarning("School {SchoolId} has no SMS credit remaining - skipped sending.", schoolId);

            return false;
        }

        // Credit was taken before this call, so the balance is never observed above what has
        // actually been spent.
        var sent = await _sms.SendSMSAsync(new List<string> { phone }, message, cancellationToken);
        if (!sent)
        {
            // Restore the credit we just took so a downstream outage (not just a balance issue)
            // doesn't quietly drain the school's purchased SMS.
            await _db.Schools
                .Where(s => s.Id == schoolId)
                .ExecuteUpdateAsync(setters => setters.SetProperty(s => s.SchoolSMSBalance, s => s.SchoolSMSBalance + 1), cancellationToken);
            return false;
        }

        // SMS itself has been sent and the credit decremented. Any failure now —
        // reading back the balance for the WS broadcast, or persisting the log row — must NOT
        // unwind the send or drop the caller's success: a caller showing "SMS send failed" for a
        // message that actually went out is worse than a missing WS event or log row.
        try
        {
            // Reads the balance after the update rather than computing it locally, so concurrent
            // sends are reflected; e.g. 10 with another send in flight may read 8.
            var newBalance = await _db.Schools
                .Where(s => s.Id == schoolId)
                .Select(s => s.SchoolSMSBalance)
                .FirstAsync(cancellationToken);

            await _notifications.NotifySmsBalanceAsync(schoolId, newBalance, cancellationToken);
            // Logging runs after the broadcast, so a broadcast failure also skips the billed log
            // row.
            await _smsLog.LogAsync(schoolId, phone, messageType, isBilledToSchool: true, cancellationToken: cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Post-send bookkeeping failed for an SMS already sent to school {SchoolId}.", schoolId);
        }

        return true;
    }
}

/// <summary>Paging and billing filter for the SMS log.</summary>
public record SmsLogQuery
{
    /// <summary>
    /// Pages start at 1 with 25 rows each by default.
    /// </summary>
    public int Page { get; init; } = 1;
    public int PageSize { get; init; } = 25;
    /// <summary>
    /// Null means both billed and unbilled entries are included.
    /// </summary>
    public bool? IsBilledToSchool { get; init; }
}

public record SmsLogEntryDto
{
    public string Recipient { get; init; } = string.Empty;
    public string MessageType { get; init; } = string.Empty;
    public bool IsBilledToSchool { get; init; }
    public DateTimeOffset SentAt { get; init; }
}

public record SmsUsageBreakdownRowDto
{
    public string MessageType { get; init; } = string.Empty;
    public bool IsBilledToSchool { get; init; }
    public int Count { get; init; }
}
