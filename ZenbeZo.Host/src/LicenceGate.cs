using ZenbeZo.Core.Data;
using ZenbeZo.Core.Licensing;

namespace ZenbeZo.Host;

/// <summary>
/// Reads the licence state for the write gate and the status endpoint, and
/// keeps the clock's high-water mark up to date.
/// </summary>
/// <remarks>
/// Nothing is read from the database until the app is ready. The high-water
/// mark is advanced and saved only when the clock has moved forward by more
/// than an hour.
/// </remarks>
public sealed class LicenceGate(LiteAppState state, LicenceService licence, TimeProvider time)
{
	/// <summary>
	/// Returns the licence evaluated with no dates until the app is ready or while no installation
	/// row exists, so the gate still answers before the database can be opened.
	/// </summary>
	public LicenceStatus Current()
	{
		DateTimeOffset? firstRunAt = null;
		DateTimeOffset? highWaterMark = null;

		if (state.Status == LiteStatus.Ready)
		{
			using var db = state.OpenDatabase();
			var installation = db.LiteInstallations.FirstOrDefault();
			if (installation is not null)
			{
				firstRunAt = installation.FirstRunAt;
				highWaterMark = installation.HighWaterMark;

				var now = time.GetUtcNow();
				// Saving only past one hour keeps a status read from writing on every call; for
				// example, a mark at 09:00 moves when the clock reads after 10:00, not at 09:45.
				if (now > installation.HighWaterMark.AddHours(1))
				{
					installation.HighWaterMark = now;
					db.SaveChanges();
				}
			}
		}

		return licence.Evaluate(firstRunAt, highWaterMark);
	}
}
