using Hangfire;

namespace RalleTo.Application.Notifications;

/// <summary>Sends an SMS on behalf of a school via Hubtel.</summary>
public interface ISchoolSmsService
{
    /// <summary>
    /// Sends one message on the school's behalf.
    /// </summary>
    [Queue("sms")]
    [AutomaticRetry(Attempts = 0)]
    Task<bool> SendAsync(Guid schoolId, string phone, string message,
        string messageType = "General", CancellationToken cancellationToken = default);
}
