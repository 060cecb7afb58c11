namespace RalleTo.Application.LiteLicences;

/// <summary>
/// Activate or check in on a Lite licence.
/// </summary>
/// <remarks>
/// <para>
/// This Lite operation does not go through the bearer-token middleware.
/// There is no account, no user and no role at this point.
/// </para>
/// <para>
/// Authentication here is the key itself: the request body carries a key the
/// client received out-of-band, and possession of it is the proof. Everything
/// downstream of a successful activation presents the resulting token as a
/// normal bearer credential; only this single call is unauthenticated.
/// </para>
/// <para>
/// Failures are reported through the returned outcome rather than thrown.
/// </para>
/// </remarks>
public interface ILiteActivationService
{
    /// <summary>
    /// Failures come back in the outcome, so callers check it instead of catching exceptions.
    /// </summary>
    Task<LiteActivationOutcome> ActivateAsync(LiteActivationRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes the same request shape as activation.
    /// </summary>
    Task<LiteActivationOutcome> CheckInAsync(LiteActivationRequest request, CancellationToken cancellationToken = default);
}
