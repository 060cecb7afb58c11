/*
 * Combines the licence file, the HTTP client and a clock to work out the install's licence state
 * and to activate or refresh its licence. Evaluate passes the stored licence, revoked flag and
 * installation ID, with the caller's timestamps, the current time, trial length and public key, to
 * LicenceEvaluator. Activation and check-in send the same request shape and both finish in Accept,
 * which saves a licence only after its signature and installation ID check out. Check-in stamps
 * its attempt time before calling out, which is what CheckInWorthTrying throttles on.
 */
using RalleTo.Application.LiteLicences;
using ZenbeZo.Core.Setup;

namespace ZenbeZo.Core.Licensing;

/// <summary>
/// Puts a key onto this install and keeps checking in. Falls back to Renvovex's licence
/// public key when no key is supplied.
/// </summary>
public sealed class LicenceService(
 LicenceStore store,
 ILicenceClient client,
 TimeProvider time,
 string? publicKey = null,
 int trialDays = 30)
{
 /// <summary>
 /// A null or blank constructor argument falls back to the built-in key used to verify every
 /// returned licence token.
 /// </summary>
 private readonly string _publicKey = string.IsNullOrWhiteSpace(publicKey)
  ? "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEP3bZgIOSBFeiYBRtvM5JTL8+djIS5Hv0zTWgfD0+GWrj6+IUtqXnuLRQv10ZscMbp0OSG5DCKR7LE16D0cx6Yw=="
  : publicKey;

 public Guid InstallationId => store.Load().InstallationId;

 /// <summary>What state this install is in right now, from the last saved answer plus this moment.</summary>
 public LicenceStatus Evaluate(DateTimeOffset? firstRunAt, DateTimeOffset? highWaterMark)
 {
  var file = store.Load();

  return LicenceEvaluator.Evaluate(new LicenceInputs(
   file.Licence,
   file.Revoked,
   file.InstallationId,
   firstRunAt,
   highWaterMark,
   time.GetUtcNow(),
   trialDays,
   _publicKey));
 }

 /// <summary>Exchanges a key for a licence and stores it, replacing any licence already here.</summary>
 public async Task<LicenceActivationResult> ActivateAsync(string licenceKey, CancellationToken cancellationToken = default)
 {
  // Null becomes empty, and surrounding spaces and letter case are removed, so " abc " and "ABC"
  // send the same key.
  var key = (licenceKey ?? "").Trim().ToUpperInvariant();

  // A local length check only; a 9-character key is rejected without any network call.
  if (key.Length < 10)
  {
   return new LicenceActivationResult(false, "invalid_key", "Enter the licence key from your email.", null);
  }

  var installation = store.Load().InstallationId;
  var result = await client.ActivateAsync(Request(key, installation), cancellationToken);

  return Accept(result, key, installation);
 }

 /// <summary>Refreshes the stored licence if there is one.</summary>
 public async Task<LicenceActivationResult?> CheckInAsync(CancellationToken cancellationToken = default)
 {
  var file = store.Load();
  var key = store.ReadKey(file);

  // ReadKey returns null when the stored key can't be decoded or unprotected, so that case also
  // means there is nothing to check in.
  if (key is null || string.IsNullOrWhiteSpace(file.Licence))
  {
   return null;
  }

  // Saved before the call so a failed or thrown request still counts as an attempt.
  store.Save(f => f.LastCheckInAttemptAt = time.GetUtcNow());

  var result = await client.CheckInAsync(Request(key, file.InstallationId), cancellationToken);

  // Revoked stays set until a later successful Accept clears it.
  if (result.Code == "revoked")
  {
   store.Save(f => f.Revoked = true);
   return new LicenceActivationResult(false, result.Code, result.Message, null);
  }

  return Accept(result, key, file.InstallationId);
 }

 public bool CheckInWorthTrying()
 {
  var file = store.Load();

  // With a licence stored, a last attempt 22 hours ago gives false and 23 hours gives true; no
  // licence always gives false.
  return !string.IsNullOrWhiteSpace(file.Licence)
   && (file.LastCheckInAttemptAt is not { } attempted || time.GetUtcNow() - attempted >= TimeSpan.FromHours(23));
 }

 private LicenceActivationResult Accept(LicenceClientResult result, string key, Guid installation)
 {
  if (!result.Succeeded)
  {
   return new LicenceActivationResult(false, result.Code, result.Message, null);
  }

  // A validly signed token issued for another installation ID is rejected too, and nothing is
  // saved.
  if (!LiteLicenceToken.TryVerify(result.Data!.Licence, _publicKey, out var claims) || claims.InstallationId != installation)
  {
   return new LicenceActivationResult(false, "bad_licence", "The licence Renvovex sent could not be verified. Please contact Renvovex.", null);
  }

  // Licence, protected key and cleared revoked flag are written together under the store's lock in
  // one file write.
  store.Save(f =>
  {
   f.Licence = result.Data.Licence;
   f.ProtectedKey = store.ProtectKey(key);
   f.Revoked = false;
  });

  return new LicenceActivationResult(true, null, null, claims.SchoolName);
 }

 private LiteActivationRequest Request(string key, Guid installation) =>
  new(key, installation, Fingerprint(), FirstRunService.AppVersion);

 private static string Fingerprint() => MachineIdentity.Fingerprint();
}
