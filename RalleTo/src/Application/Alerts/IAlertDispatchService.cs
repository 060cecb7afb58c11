namespace RalleTo.Application.Alerts;

/// <summary>
/// Delivers a recorded network alert.
/// </summary>
public interface IAlertDispatchService
{
    /// <summary>
    /// Takes only the id of an alert that was already recorded, so the alert must exist before it
    /// is dispatched.
    /// </summary>
    Task DispatchAsync(Guid alertId, CancellationToken cancellationToken = default);
}
