/*
 * Contract for online presence keyed by scheme plus user id: touch and remove change a user's
 * presence, CountAsync returns a total, and counts can be recorded and read back as history
 * samples.
 */
namespace RalleTo.Application.Common;

public interface IPresenceTracker
{
    Task TouchAsync(string scheme, string userId, CancellationToken cancellationToken = default);
    Task RemoveAsync(string scheme, string userId, CancellationToken cancellationToken = default);
    Task<int> CountAsync(CancellationToken cancellationToken = default);
    Task<IReadOnlyList<PresenceSample>> GetHistoryAsync(CancellationToken cancellationToken = default);
    Task RecordSampleAsync(int count, CancellationToken cancellationToken = default);
}
