/*
 * Gives the platform owner's admin actions over Lite licences: paged listing and detail reads,
 * hand issuing, key resending, withdrawal and reinstatement, and switching off one computer's
 * activation. Each write loads the licence or activation through the shared db context, changes
 * status or timestamps, and saves. It then sends a platform notification, so that notification
 * only follows a successful save. Read results pass through Map, which masks the key and adds a
 * count of active activations, so full keys leave this class only from IssueAsync.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Common;
using RalleTo.Application.PlatformNotifications;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;

namespace RalleTo.Application.LiteLicences;

/// <summary>
/// The platform owner's control of Renvovex Lite licences: issuing one by hand, resending a key,
/// pulling one back from a school, reinstating one, and freeing a computer held on it. Distinct
/// from the school surface in <see cref="LiteLicenceService"/>, which is what a school's own
/// administrator sees of <i>their</i> licence.
/// </summary>
/// <remarks>
/// <para>
/// Withdrawal sets status only, and is therefore reversible: a revoked licence's key is retained
/// and its computers are not signed out (see <see cref="RevokeAsync"/>).
/// </para>
/// </remarks>
public partial class LiteLicenceAdminService(
	IApplicationDbContext db,
	IEmailSender email,
	IPlatformNotifier notifier,
	TimeProvider clock,
	ILogger<LiteLicenceAdminService> logger) : ILiteLicenceAdminService
{
	/// <summary>Default life of an issued key when the owner does not say: one year.</summary>
	public const int DefaultValidDays = 365;

	/// <summary>Longest life an issued key may be given.</summary>
	public const int MaxValidDays = 1100;

	/// <summary>
	/// Returns one page of licences, newest first, with the total that matches the filters. Each
	/// row carries its count of active computers.
	/// </summary>
	public async Task<PagedResult<LiteLicenceAdminDto>> ListAsync(
		int page,
		int pageSize,
		string? search,
		string? status,
		CancellationToken cancellationToken = default)
	{
		// Clamps paging input. Page 0 becomes 1, and a pageSize of 500 becomes 100 or 0 becomes 1.
		// Page 3 at size 20 skips 40 rows.
		page = Math.Max(1, page);
		pageSize = Math.Clamp(pageSize, 1, 100);

		IQueryable<LiteLicence> query = db.LiteLicences.AsNoTracking();

		// A status that is null or not recognised leaves the list unfiltered. Matching ignores
		// case, so "revoked" works.
		if (Enum.TryParse<LiteLicenceStatus>(status, true, out LiteLicenceStatus wanted))
		{
			query = query.Where(l => l.Status == wanted);
		}

		if (!string.IsNullOrWhiteSpace(search))
		{
			// Both sides are lowercased so the search ignores case. A licence with no key is
			// matched only on its other fields.
			string term = search.Trim().ToLower();
			query = query.Where(l =>
				l.Email.ToLower().Contains(term) ||
				l.BuyerName.ToLower().Contains(term) ||
				l.SchoolName.ToLower().Contains(term) ||
				l.Reference.ToLower().Contains(term) ||
				(l.LicenceKey != null && l.LicenceKey.ToLower().Contains(term)));
		}

		// Counts before paging, so TotalCount covers every matching licence, not just this page.
		int totalCount = await query.CountAsync(cancellationToken);

		List<LiteLicence> licences = await query
			.OrderByDescending(l => l.CreatedAt)
			.Skip((page - 1) * pageSize)
			.Take(pageSize)
			.ToListAsync(cancellationToken);

		// One grouped query counts active activations for the page's licences only, rather than
		// one query per licence.
		List<Guid> ids = licences.Select(r => r.Id).ToList();
		Dictionary<Guid, int> counts = await db.LiteActivations
			.AsNoTracking()
			.Where(a => ids.Contains(a.LicenceId) && a.IsActive)
			.GroupBy(a => a.LicenceId)
			.Select(g => new { g.Key, Count = g.Count() })
			.ToDictionaryAsync(x => x.Key, x => x.Count, cancellationToken);

		// A licence with no active activation has no entry in counts, so GetValueOrDefault gives
		// it 0.
		return new PagedResult<LiteLicenceAdminDto>
		{
			Items = licences.Select(r => Map(r, counts.GetValueOrDefault(r.Id))).ToList(),
			Page = page,
			PageSize = pageSize,
			TotalCount = totalCount
		};
	}

	/// <summary>
	/// Loads one licence with every activation, active or not, newest first. The active count in
	/// the summary is taken from that same list.
	/// </summary>
	public async Task<Result<LiteLicenceDetailDto>> GetAsync(Guid id, CancellationToken cancellationToken = default)
	{
		LiteLicence? licence = await db.LiteLicences
			.AsNoTracking()
			.FirstOrDefaultAsync(l => l.Id == id, cancellationToken);
		if (licence is null)
		{
			return Result<LiteLicenceDetailDto>.Failure("Licence not found.");
		}

		List<LiteActivation> activations = await db.LiteActivations
			.AsNoTracking()
			.Where(a => a.LicenceId == id)
			.OrderByDescending(a => a.CreatedAt)
			.ToListAsync(cancellationToken);

		return Result<LiteLicenceDetailDto>.Success(new LiteLicenceDetailDto(
			Map(licence, activations.Count(a => a.IsActive)),
			activations
				.Select(a => new LiteActivationAdminDto(a.Id, a.InstallationId, a.AppVersion, a.CreatedAt, a.LastCheckInAt, a.IsActive))
				.ToList()));
	}

	/// <inheritdoc />
	public async Task<Result<IssuedLiteLicenceDto>> IssueAsync(
		IssueLiteLicenceRequest request,
		string adminName,
		CancellationToken cancellationToken = default)
	{
		// Null text fields become empty strings, so the length checks below reject them instead of
		// throwing.
		string address = request.Email?.Trim() ?? "";
		string buyerName = request.BuyerName?.Trim() ?? "";
		string schoolName = request.SchoolName?.Trim() ?? "";
		string? phone = string.IsNullOrWhiteSpace(request.Phone) ? null : request.Phone.Trim();
		string? note = string.IsNullOrWhiteSpace(request.Note) ? null : request.Note.Trim();
		// An omitted ValidDays means DefaultValidDays (365). An explicit 0 is rejected by the
		// range check below.
		int validDays = request.ValidDays ?? DefaultValidDays;

		// Collects every problem before returning, so the caller sees all errors at once rather
		// than one per attempt.
		List<string> errors = [];
		if (!LiteLicenceService.IsValidEmail(address))
		{
			errors.Add("Enter a valid email address.");
		}
		if (buyerName.Length is < 2 or > 200)
		{
			errors.Add("Enter the person's name.");
		}
		if (schoolName.Length is < 2 or > 200)
		{
			errors.Add("Enter the school's name.");
		}
		if (phone is not null && phone.Length > 32)
		{
			errors.Add("That phone number is too long.");
		}
		if (note is not null && note.Length > 500)
		{
			errors.Add("Keep the note under 500 characters.");
		}
		if (validDays is < 1 or > MaxValidDays)
		{
			errors.Add($"Valid days must be between 1 and {MaxValidDays}.");
		}
		if (errors.Count > 0)
		{
			return Result<IssuedLiteLicenceDto>.Failure([.. errors]);
		}

		// One timestamp serves as PaidAt, as the start of ExpiresAt, and as KeyEmailedAt. For
		// example, 30 valid days gives an expiry exactly 30 days after PaidAt.
		DateTimeOffset now = clock.GetUtcNow();

		LiteLicence licence = new()
		{
			Reference = await LiteLicenceKeyGenerator.NewReferenceAsync(db, "ISS", cancellationToken),
			LicenceKey = await LiteLicenceKeyGenerator.NewKeyAsync(db, cancellationToken),
			Email = address,
			BuyerName = buyerName,
			SchoolName = schoolName,
			Phone = phone,
			AmountMinor = 0, // Issued by hand, not sold: nothing passed through a processor.
			Currency = "GHS",
			Status = LiteLicenceStatus.Active,
			Source = LiteLicenceSource.Issued,
			IssuedBy = adminName,
			Note = note,
			PaidAt = now,
			ExpiresAt = now.AddDays(validDays)
		};
		// Saves before emailing, so a key is sent only for a licence already stored. If sending
		// throws, the licence stays saved with KeyEmailedAt unset.
		db.LiteLicences.Add(licence);
		await db.SaveChangesAsync(cancellationToken);

		if (request.SendEmail)
		{
			await email.SendAsync(
				licence.Email,
				licence.BuyerName,
				"Your Renvovex Lite licence key",
				PlatformEmails.LiteLicenceKeyHtml(licence.BuyerName, licence.SchoolName, licence.LicenceKey!, licence.ExpiresAt!.Value),
				cancellationToken);

			// A second save records the send. It runs only when an email actually went out.
			licence.KeyEmailedAt = now;
			await db.SaveChangesAsync(cancellationToken);
		}

		await notifier.NotifyAsync(
			"lite.licence.issued",
			"Renvovex Lite licence issued",
			$"{adminName} issued a {validDays} day licence for {schoolName} ({address}).{(note is null ? "" : $" Note: {note}")}",
			licence.Id,
			cancellationToken: cancellationToken);

		// The new licence has no activations yet, hence 0. This is the one result that returns the
		// full, unmasked key.
		return Result<IssuedLiteLicenceDto>.Success(new IssuedLiteLicenceDto(Map(licence, 0), licence.LicenceKey!));
	}

	/// <inheritdoc />
	public async Task<Result> ResendKeyAsync(Guid id, string adminName, CancellationToken cancellationToken = default)
	{
		// Loaded with tracking so the KeyEmailedAt change below is saved.
		LiteLicence? licence = await db.LiteLicences.FirstOrDefaultAsync(l => l.Id == id, cancellationToken);
		if (licence is null)
		{
			return Result.Failure("Licence not found.");
		}
		// Revoked or keyless licences are refused, as is any licence without an expiry, because
		// the email shows the expiry date.
		if (licence.Status != LiteLicenceStatus.Active || licence.LicenceKey is null || licence.ExpiresAt is null)
		{
			return Result.Failure("Only a paid, active licence has a key to send.");
		}

		await email.SendAsync(
			licence.Email,
			licence.BuyerName,
			"Your Renvovex Lite licence key",
			PlatformEmails.LiteLicenceKeyHtml(licence.BuyerName, licence.SchoolName, licence.LicenceKey, licence.ExpiresAt.Value),
			cancellationToken);

		// Stamped after the send returns, so a failed send leaves the previous value.
		licence.KeyEmailedAt = clock.GetUtcNow();
		await db.SaveChangesAsync(cancellationToken);

		await notifier.NotifyAsync(
			"lite.licence.resent",
			"Renvovex Lite key re-sent",
			$"{adminName} re-sent the licence key for {licence.SchoolName} to {licence.Email}.",
			licence.Id,
			cancellationToken: cancellationToken);

		return Result.Success();
	}

	/// <inheritdoc />
	public async Task<Result> RevokeAsync(Guid id, string reason, string adminName, CancellationToken cancellationToken = default)
	{
		// The trimmed reason must be at least 5 characters. It is stored only in the notification
		// text, not on the licence.
		reason = reason?.Trim();
		if (string.IsNullOrEmpty(reason) || reason.Length < 5)
		{
			return Result.Failure("Give a reason (at least 5 characters). It is kept in the record.");
		}

		LiteLicence? licence = await db.LiteLicences.FirstOrDefaultAsync(l => l.Id == id, cancellationToken);
		if (licence is null)
		{
			return Result.Failure("Licence not found.");
		}
		// Only Active may move to Revoked. Withdrawing twice fails instead of sending a second
		// notification.
		if (licence.Status != LiteLicenceStatus.Active)
		{
			return Result.Failure("Only an active licence can be withdrawn.");
		}

		// Only status and UpdatedAt change. The key and activations stay, which is what lets
		// ReinstateAsync undo this.
		licence.Status = LiteLicenceStatus.Revoked;
		licence.UpdatedAt = clock.GetUtcNow();

		try
		{
			await db.SaveChangesAsync(cancellationToken);
		}
		catch (DbUpdateConcurrencyException)
		{
			// A concurrent edit returns a failure and skips the notification, so no withdrawal is
			// announced that did not happen.
			return Result.Failure("This licence was just changed by someone else. Reload and try again.");
		}

		await notifier.NotifyAsync(
			"lite.licence.revoked",
			"Renvovex Lite licence withdrawn",
			$"{adminName} withdrew the licence for {licence.SchoolName} ({licence.Email}). Reason: {reason}",
			licence.Id,
			cancellationToken: cancellationToken);

		return Result.Success();
	}

	/// <inheritdoc />
	public async Task<Result> ReinstateAsync(Guid id, string adminName, CancellationToken cancellationToken = default)
	{
		LiteLicence? licence = await db.LiteLicences.FirstOrDefaultAsync(l => l.Id == id, cancellationToken);
		if (licence is null)
		{
			return Result.Failure("Licence not found.");
		}
		// Requires Revoked status and a key to restore. Any other status is refused.
		if (licence.Status != LiteLicenceStatus.Revoked || licence.LicenceKey is null)
		{
			return Result.Failure("Only a withdrawn licence can be reinstated.");
		}

		licence.Status = LiteLicenceStatus.Active;
		licence.UpdatedAt = clock.GetUtcNow();

		try
		{
			await db.SaveChangesAsync(cancellationToken);
		}
		catch (DbUpdateConcurrencyException)
		{
			return Result.Failure("This licence was just changed by someone else. Reload and try again.");
		}

		await notifier.NotifyAsync(
			"lite.licence.reinstated",
			"Renvovex Lite licence reinstated",
			$"{adminName} reinstated the licence for {licence.SchoolName} ({licence.Email}).",
			licence.Id,
			cancellationToken: cancellationToken);

		return Result.Success();
	}

	/// <inheritdoc />
	public async Task<Result> DeactivateActivationAsync(Guid id, Guid activationId, string adminName, CancellationToken cancellationToken = default)
	{
		// Matches on both ids, so an activation that belongs to another licence counts as not
		// found.
		LiteActivation? activation = await db.LiteActivations.FirstOrDefaultAsync(a => a.Id == activationId && a.LicenceId == id, cancellationToken);
		if (activation is null)
		{
			return Result.Failure("Activation not found.");
		}

		// Already freed: nothing to record, and the caller asked for no more than this.
		if (!activation.IsActive)
		{
			return Result.Success();
		}

		// Read without tracking only for the school name in the notification. It is not changed
		// here.
		LiteLicence licence = await db.LiteLicences.AsNoTracking().FirstAsync(l => l.Id == id, cancellationToken);

		activation.IsActive = false;
		activation.DeactivatedAt = clock.GetUtcNow();
		// UpdatedAt takes the same instant as DeactivatedAt.
		activation.UpdatedAt = activation.DeactivatedAt;
		await db.SaveChangesAsync(cancellationToken);

		logger.LogInformation("Lite activation {Activation} of licence {Licence} switched off by {Admin}.", activationId, id, adminName);

		await notifier.NotifyAsync(
			"lite.licence.moved",
			"Renvovex Lite computer switched off",
			$"{adminName} switched off one computer on the licence for {licence.SchoolName}, freeing a place to activate another.",
			id,
			cancellationToken: cancellationToken);

		return Result.Success();
	}

	/// <summary>
	/// Builds the admin row. The key is masked, and a missing key shows as an empty string. Whether
	/// the key was emailed becomes a flag, not a date.
	/// </summary>
	private static LiteLicenceAdminDto Map(LiteLicence l, int activeActivations) => new(
		l.Id,
		l.Reference,
		l.BuyerName,
		l.Email,
		l.SchoolName,
		l.Phone,
		l.AmountMinor,
		l.Currency,
		l.Status.ToString(),
		MaskKey(l.LicenceKey) ?? string.Empty,
		l.CreatedAt,
		l.PaidAt,
		l.ExpiresAt,
		l.KeyEmailedAt is not null,
		activeActivations,
		// A website purchase has no source label; a licence handed out by staff is marked as issued.
		l.Source == LiteLicenceSource.Purchase ? null : "issued",
		l.IssuedBy,
		l.Note);

	/// <summary>
	/// Masks the middle of a licence key for the list view, keeping its shape so it can be
	/// recognised.
	/// </summary>
	internal static string? MaskKey(string? key)
	{
		// A null or empty key returns null, which Map turns into an empty string.
		if (string.IsNullOrEmpty(key))
		{
			return null;
		}

		// Keeps the first and last groups and hides the rest.
		string[] parts = key.Split('-');
		// "ABCD-EFGH-IJKL" becomes "ABCD-****-IJKL". A key with no dash becomes "*****", whatever
		// its length. A two-group key such as "AB-CD" is shown whole.
		return parts.Length < 2
			? "*****"
			: string.Join('-', parts.Select((p, i) => i == 0 || i == parts.Length - 1 ? p : new string('*', p.Length)));
	}
}
