/*
 * Checks a licence key and installation id, then activates or checks in that installation and
 * returns a signed licence string. ActivateAsync and CheckInAsync share RunAsync and differ only
 * in whether the installation must already hold an active activation. RunAsync rejects unknown,
 * pending, revoked and expired licences, with a grace window for check-ins only. It then finds or
 * creates the activation record, subject to a configured cap, and refreshes its details. Changes
 * are saved only after the signer returns a licence string; each tunable number comes from
 * settings through PositiveAsync, with a default as fallback.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.LiteLicences;

/// <summary>
/// <inheritdoc cref="ILiteActivationService" />
/// </summary>
public class LiteActivationService : ILiteActivationService
{
    /// <summary> Setting keys read through the app information service. </summary>
    public const string MaxActivationsKey = "ZenbeZoMaxActivations";
    public const string CheckInDaysKey = "ZenbeZoCheckInDays";
    public const string GraceDaysKey = "ZenbeZoGraceDays";

    /// <summary> Fallbacks when the settings are absent or not positive. </summary>
    public const int DefaultMaxActivations = 2;
    public const int DefaultCheckInDays = 60;
    public const int DefaultGraceDays = 30;

    private readonly IApplicationDbContext _db;
    private readonly IAppInformationService _appInfo;
    private readonly ILiteLicenceSigner _signer;
    private readonly TimeProvider _clock;
    private readonly ILogger<LiteActivationService> _logger;

    public LiteActivationService(
        IApplicationDbContext db,
        IAppInformationService appInfo,
        ILiteLicenceSigner signer,
        TimeProvider clock,
        ILogger<LiteActivationService> logger)
    {
        _db = db;
        _appInfo = appInfo;
        _signer = signer;
        _clock = clock;
        _logger = logger;
    }

    /// <inheritdoc />
    public Task<LiteActivationOutcome> ActivateAsync(LiteActivationRequest request, CancellationToken cancellationToken = default)
        => RunAsync(request, mustAlreadyBeActivated: false, cancellationToken);

    /// <inheritdoc />
    public Task<LiteActivationOutcome> CheckInAsync(LiteActivationRequest request, CancellationToken cancellationToken = default)
        => RunAsync(request, mustAlreadyBeActivated: true, cancellationToken);

    private async Task<LiteActivationOutcome> RunAsync(LiteActivationRequest request, bool mustAlreadyBeActivated, CancellationToken cancellationToken)
    {
        // Null becomes empty, then the key is trimmed and upper-cased before the length check and
        // lookup, so " ab12cd34ef " is looked up as "AB12CD34EF". Accepted lengths run from 10 to
        // 40 inclusive.
        string key = (request.LicenceKey ?? "").Trim().ToUpperInvariant();
        if (key.Length < 10 || key.Length > 40 || request.InstallationId == Guid.Empty)
            return LiteActivationOutcome.Fail("invalid_key", "That licence key is not valid. Check it against the email we sent you.");

        LiteLicence? licence = await _db.LiteLicences.FirstOrDefaultAsync(l => l.LicenceKey == key, cancellationToken);

        // Pending licences get the same reply as unknown keys, so the caller cannot tell the two
        // apart.
        if (licence is null || licence.Status == LiteLicenceStatus.Pending)
            return LiteActivationOutcome.Fail("invalid_key", "That licence key is not valid. Check it against the email we sent you.");

        if (licence.Status == LiteLicenceStatus.Revoked)
            return LiteActivationOutcome.Fail("revoked", "This licence has been withdrawn. Please contact Renvovex.");

        // A single reading of the clock feeds the expiry test, the stored timestamps and the
        // check-in deadline, so they all agree.
        DateTimeOffset now = _clock.GetUtcNow();
        int graceDays = await PositiveAsync(GraceDaysKey, DefaultGraceDays, cancellationToken);

        // A null ExpiresAt also enters this block and always fails, because withinGrace needs a
        // date. With 30 grace days, a check-in 10 days after expiry passes and one 31 days after
        // fails.
        if (licence.ExpiresAt is not { } expiresAt || expiresAt <= now)
        {
            // A client that is already licensed keeps working through the grace window even if its
            // licence lapsed since. A first activation gets refused, and a check-in only once the
            // lapse has gone past grace rather than the moment the date passes.
            bool withinGrace = mustAlreadyBeActivated
                && licence.ExpiresAt is { } lapsedAt
                && lapsedAt.AddDays(graceDays) > now;
            if (!withinGrace)
                return LiteActivationOutcome.Fail("expired", "This licence has expired. Please renew it at renvovex.com.");
        }

        // Only active activations count toward the cap and can match this installation.
        List<LiteActivation> activations = await _db.LiteActivations
            .Where(a => a.LicenceId == licence.Id && a.IsActive)
            .ToListAsync(cancellationToken);

        // An installation that is already active skips the cap, so reactivating the same computer
        // never hits the limit.
        LiteActivation? existing = activations.FirstOrDefault(a => a.InstallationId == request.InstallationId);

        if (existing is null)
        {
            if (mustAlreadyBeActivated)
                return LiteActivationOutcome.Fail("not_activated", "This computer is not activated for that licence. Enter the key to activate it.");

            int maxActivations = await PositiveAsync(MaxActivationsKey, DefaultMaxActivations, cancellationToken);
            // With a cap of 2 and two other active installations, the reply is "limit_reached" and
            // reports 2 computers.
            if (activations.Count >= maxActivations)
                return LiteActivationOutcome.Fail(
                    "limit_reached",
                    $"This licence is already in use on {activations.Count} computer{(activations.Count == 1 ? "" : "s")}. Contact Renvovex to move it.");

            // The new record is only tracked by the context here and is written by
            // SaveChangesAsync further down.
            existing = new LiteActivation { LicenceId = licence.Id, InstallationId = request.InstallationId };
            _db.LiteActivations.Add(existing);
        }

        // Client-supplied values are cut to the column lengths, and null stays null.
        existing.FingerprintHash = Truncate(request.FingerprintHash, 128);
        existing.AppVersion = Truncate(request.AppVersion, 32);
        existing.LastCheckInAt = now;
        existing.UpdatedAt = now;

        int checkInDays = await PositiveAsync(CheckInDaysKey, DefaultCheckInDays, cancellationToken);
        int maxActivationsForLicence = await PositiveAsync(MaxActivationsKey, DefaultMaxActivations, cancellationToken);

        // ExpiresAt cannot be null here, because a null expiry was refused above. CheckInBy is now
        // plus the check-in days, which by default is 60 days from this call.
        string licenceString = _signer.Sign(new LiteLicenceClaims
        {
            LicenceId = licence.Id,
            CustomerName = licence.BuyerName,
            SchoolName = licence.SchoolName,
            InstallationId = request.InstallationId,
            IssuedAt = now,
            ValidUntil = licence.ExpiresAt!.Value,
            CheckInBy = now.AddDays(checkInDays),
            GraceDays = graceDays,
            MaxActivations = maxActivationsForLicence
        });

        // This returns before SaveChangesAsync, so the refreshed details are not saved.
        if (licenceString is null)
        {
            _logger.LogError("A Renvovex Lite licence was requested but LiteLicence:SigningKey is not configured.");
            return LiteActivationOutcome.Fail("unavailable", "Activation is not available right now. Please try again later or contact Renvovex.");
        }

        await _db.SaveChangesAsync(cancellationToken);

        return LiteActivationOutcome.Ok(new LiteActivationDto(licenceString, licence.SchoolName, licence.BuyerName, licence.ExpiresAt.Value));
    }

    /// <summary>
    /// A missing, zero or negative setting gives the fallback, so 0 for the activation cap becomes
    /// 2.
    /// </summary>
    private async Task<int> PositiveAsync(string key, int fallback, CancellationToken cancellationToken)
    {
        int? value = await _appInfo.GetIntAsync(key, cancellationToken);
        return value is > 0 ? value.Value : fallback;
    }

    /// <summary>
    /// With max 2, "abc" becomes "ab", and shorter strings and null come back unchanged.
    /// </summary>
    private static string? Truncate(string? value, int max) => value?.Length > max ? value[..max] : value;
}
