using RalleTo.Application.Common;

namespace RalleTo.Application.Notifications;

/// <summary>Logs and reports outgoing SMS, both school-sent and platform-sent.</summary>
public interface ISmsLogService
{
    /// <summary>Writes one SMS log entry.</summary>
    Task LogAsync(Guid? schoolId, string recipient, string messageType, bool isBilledToSchool,
        CancellationToken cancellationToken = default);

    /// <summary>Paginated, filterable SMS history for a school.</summary>
    Task<PagedResult<SmsLogEntryDto>> GetHistoryAsync(Guid schoolId, SmsLogQuery query,
        CancellationToken cancellationToken = default);

    /// <summary>SMS usage for a school broken down by source.</summary>
    Task<List<SmsUsageBreakdownRowDto>> GetUsageBreakdownAsync(Guid schoolId, CancellationToken cancellationToken = default);
}
