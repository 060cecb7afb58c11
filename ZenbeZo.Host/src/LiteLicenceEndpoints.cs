/*
 * Maps a /licence group onto the given route group: a GET that returns the current status shaped
 * by Describe, an activation POST that takes a typed key, and a check-in POST on demand. Each POST
 * answers 400 with the service's code and message when it fails. On success it appends an audit
 * entry, then replies with a fresh status from LicenceGate.
 */
using Microsoft.AspNetCore.Routing;
using ZenbeZo.Core.Audit;
using ZenbeZo.Core.Licensing;

namespace ZenbeZo.Host;

/// <summary>
/// Reports on the local licence, and receives one typed in an envelope.
/// </summary>
public static class LiteLicenceEndpoints
{
	public static void Map(RouteGroupBuilder lite)
	{
		var licence = lite.MapGroup("/licence");

		licence.MapGet("", (LicenceGate gate) =>
			Results.Ok(Describe(gate.Current())));

		licence.MapPost("/activate", async (
			ActivateRequest request,
			LicenceService licenceService,
			LicenceGate gate,
			LiteAppState state,
			TimeProvider time,
			CancellationToken ct) =>
		{
			var result = await licenceService.ActivateAsync(request.LicenceKey, ct);
			if (!result.Succeeded)
			{
				return Results.BadRequest(new { code = result.Code, errors = new[] { result.Message } });
			}

			await AuditAsync(state, "licence.activated",
				$"Licence activated for \"{result.SchoolName}\".", time, ct);
			return Results.Ok(Describe(gate.Current()));
		});

		licence.MapPost("/check-in", async (
			LicenceService licenceService,
			LicenceGate gate,
			LiteAppState state,
			TimeProvider time,
			CancellationToken ct) =>
		{
			var result = await licenceService.CheckInAsync(ct);
			// A null result means no licence is held here, so a fixed no_licence error is returned
			// and nothing is audited.
			if (result is null)
			{
				return Results.BadRequest(new
				{
					code = "no_licence",
					errors = new[] { "There is no licence on this computer to check in." },
				});
			}

			if (!result.Succeeded)
			{
				// Among the failures, only a revocation is audited, with the same action and
				// detail that the hourly background check-in writes.
				if (result.Code == "revoked")
				{
					await AuditAsync(state, "licence.revoked",
						"Renvovex withdrew this licence at a check-in.", time, ct);
				}

				return Results.BadRequest(new { code = result.Code, errors = new[] { result.Message } });
			}

			await AuditAsync(state, "licence.checked-in", "Checked in with Renvovex.", time, ct);
			return Results.Ok(Describe(gate.Current()));
		});
	}

	/// <summary>
	/// What the shell needs, and nothing it does not.
	/// </summary>
	public static object Describe(LicenceStatus s) => new
	{
		state = s.State.ToString(),
		canWrite = s.CanWrite,
		message = s.Message,
		daysLeft = s.DaysLeft,
		schoolName = s.SchoolName,
		validUntil = s.ValidUntil,
		checkInDue = s.CheckInDue,
		installationId = s.InstallationId,
		trialDays = s.TrialDays,
	};

	private static async Task AuditAsync(LiteAppState state, string action, string detail,
		TimeProvider time, CancellationToken ct)
	{
		// Until the app is ready no audit entry is written, and the request carries on as if it
		// had been.
		if (state.Status != LiteStatus.Ready)
		{
			return;
		}

		using var db = state.OpenDatabase();
		await AuditChain.AppendAsync(
			db,
			action: action,
			detail: detail,
			actorId: null,
			actorName: "Licence",
			when: time.GetUtcNow(),
			ct);
		await db.SaveChangesAsync(ct);
	}
}

/// <summary>
/// Body of the activate request; its key is passed unchanged to ActivateAsync.
/// </summary>
public sealed record ActivateRequest(string LicenceKey);
