/*
 * Declares notifying status-page subscribers about an update to one incident, which is identified
 * by its id.
 */
namespace RalleTo.Application.StatusPage;

public interface IStatusSubscriptionNotifier
{
    Task NotifyIncidentUpdateAsync(Guid incidentId, CancellationToken cancellationToken = default);
}
