namespace RalleTo.Application.Activity;

/// <summary>
/// Delivers one recorded activity notice as a push notification.
/// </summary>
public interface IActivityPushService
{
    /// <summary>
    /// Takes only the id of a notice that was already saved, so the notice must be written before
    /// this is called.
    /// </summary>
    Task PushAsync(Guid activityLogId, CancellationToken cancellationToken = default);
}
