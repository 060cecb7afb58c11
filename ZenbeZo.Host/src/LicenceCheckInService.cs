using ZenbeZo.Core.Audit;
using ZenbeZo.Core.Licensing;

namespace ZenbeZo.Host;

/// <summary>
/// Asks Renvovex, whenever a check-in is due, whether the licence is still good.
/// </summary>
/// <remarks>
/// Wakes every hour and leaves it to <see cref="LicenceService.CheckInWorthTrying"/>
/// to decide whether a check-in is due. A revocation is recorded in the audit
/// chain once the app is ready.
/// </remarks>
public sealed class LicenceCheckInService(
	LicenceService licence,
	LiteAppState state,
	TimeProvider time,
	ILogger<LicenceCheckInService> logger) : BackgroundService
{
	/// <summary>
	/// The loop checks first and then waits, so a check-in can happen right at start-up before the
	/// first hour passes.
	/// </summary>
	protected override async Task ExecuteAsync(CancellationToken stoppingToken)
	{
		while (!stoppingToken.IsCancellationRequested)
		{
			try
			{
				if (licence.CheckInWorthTrying())
				{
					var result = await licence.CheckInAsync(stoppingToken);
					if (result is not null)
					{
						await AuditAsync(result, stoppingToken);
					}
				}
			}
			catch (Exception e) when (e is not OperationCanceledException)
			{
				logger.LogWarning(e, "The licence check-in failed.");
			}

			try
			{
				// Cancellation during the wait ends the loop quietly rather than ending it with an
				// exception.
				await Task.Delay(TimeSpan.FromHours(1), stoppingToken);
			}
			catch (OperationCanceledException)
			{
				break;
			}
		}
	}

	private async Task AuditAsync(LicenceActivationResult result, CancellationToken ct)
	{
		// Only a revocation is recorded.

		if (state.Status != LiteStatus.Ready || result.Code != "revoked")
		{
			return;
		}

		using var db = state.OpenDatabase();
		await AuditChain.AppendAsync(
			db,
			action: "licence.revoked",
			detail: "Renvovex withdrew this licence at a check-in.",
			actorId: null,
			actorName: "Licence",
			when: time.GetUtcNow(),
			ct);
		// The appended entry is written only by this save, so both calls use the same context.
		await db.SaveChangesAsync(ct);
	}
}
