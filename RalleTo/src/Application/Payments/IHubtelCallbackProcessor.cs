namespace RalleTo.Application.Payments;

/// <summary>
/// Handles Hubtel payment completion callbacks.
/// </summary>
public interface IHubtelCallbackProcessor
{
    /// <summary>Processes one callback for the given client reference.</summary>
    Task ProcessAsync(string clientReference, bool isSuccessful, string? channel, CancellationToken cancellationToken = default);
}
