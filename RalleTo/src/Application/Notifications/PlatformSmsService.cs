using EvvoRix.Sms;

namespace RalleTo.Application.Notifications;

/// <summary>
/// SMS send for platform-level notifications that does not touch a school's SMS balance.
/// After a successful send each recipient is logged as not billed to the school, attributed to
/// the given school when one is passed.
/// </summary>
public class PlatformSmsService : IPlatformSmsService
{
    private readonly ISmsService _sms;
    private readonly ISmsLogService _smsLog;

    public PlatformSmsService(ISmsService sms, ISmsLogService smsLog)
    {
        _sms = sms;
        _smsLog = smsLog;
    }

    public async Task<bool> SendAsync(
        Guid? schoolId,
        List<string> phone,
        string message,
        string messageType,
        CancellationToken cancellationToken = default)
    {
        // On a failed send nothing is logged, so the log only ever holds messages that went out.
        if (!await _sms.SendSMSAsync(phone, message, cancellationToken))
            return false;

        // One log row per recipient; an empty list sends whatever the provider does and logs
        // nothing.
        foreach (var number in phone)
            await _smsLog.LogAsync(schoolId, number, messageType, isBilledToSchool: false, cancellationToken: cancellationToken);

        return true;
    }
}
