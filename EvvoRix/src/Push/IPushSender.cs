namespace EvvoRix.Push;

/// <summary>
/// The push-notification seam (FCM today). Mirrors the IEmailSender/ISmsService pattern:
/// broadcast one notification to many device tokens, failure-tolerant, so a bulk send to a
/// school's whole cohort of phones never breaks halfway.
/// </summary>
public interface IPushSender
{
    /// <summary>
    /// Sends one notification (with an optional data payload, a string map) to every token,
    /// returning the tokens that are no longer registered so the caller can prune them.
    /// `type` is the deep-link routing key (e.g. "announcement", "message", "absence").
    /// </summary>
    Task<IReadOnlyList<string>> SendAsync(
        IReadOnlyCollection<string> tokens,
        string type,
        IReadOnlyDictionary<string, string>? data,
        CancellationToken cancellationToken = default);
}
