namespace RalleTo.Application.Notifications;

/// <summary>
/// Sends SMS on behalf of Renvovex itself (password-reset codes, etc.) — not a school.
/// </summary>
public interface IPlatformSmsService
{
    /// <summary>Returns whether the provider accepted the message.</summary>
    Task<bool> SendAsync(Guid? schoolId, List<string> phone, string message, string messageType,
        CancellationToken cancellationToken = default);
}
