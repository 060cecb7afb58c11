/*
 * Lets a signed-in Assess user view and manage their own two-factor setup: status, enrolment in
 * two steps, turning it off and regenerating recovery codes. Every action first looks up the
 * account behind the NameIdentifier claim through IAssessAuthService. With no account, Status
 * reports everything false and the other actions refuse with NotAccountHolder. The account id,
 * under the "renvovex.assess" key, is what ITwoFactorService works on. The two actions that take a
 * TwoFactorReauthRequest also check the password and are rate limited.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RennoRex.RateLimiting;
using RalleTo.Application.Assess;
using RalleTo.Application.TwoFactor;

namespace RennoRex.Controllers.Assess;

/// <summary>
/// Two-factor authentication for Assess account holders. Users who sign in through their
/// school desk have no account here, so their two-factor is managed there.
/// </summary>
[ApiController]
[Route("assess/account/2fa")]
[Authorize(AuthenticationSchemes = "renvovex.assess")]
public class AssessTwoFactorController(ITwoFactorService twoFactor, IAssessAuthService auth) : ControllerBase
{
   private static readonly object NotAccountHolder =
      new { errors = new[] { "You sign in through your school desk, so your two-factor is managed there." } };

   /// <summary>
   /// The claim must hold a GUID; Guid.Parse throws if it is missing or malformed.
   /// </summary>
   private Guid CurrentUserId =>
      Guid.Parse(User.FindFirstValue(System.Security.Claims.ClaimTypes.NameIdentifier)!);

   [HttpGet("status")]
   public async Task<IActionResult> Status(CancellationToken cancellationToken)
   {
      var account = await auth.FindAccountForUserAsync(CurrentUserId, cancellationToken);
      // A desk sign-in gets a normal 200 with canSelfManage false rather than an error, so status
      // can always be asked.
      if (account == null)
         return Ok(new { canSelfManage = false, enabled = false, required = false });

      var status = await twoFactor.GetStatusAsync("renvovex.assess", account.Id, cancellationToken);
      return Ok(new { canSelfManage = true, enabled = status.Enabled, required = status.Required });
   }

   [HttpPost("begin")]
   public async Task<IActionResult> Begin(CancellationToken cancellationToken)
   {
      var account = await auth.FindAccountForUserAsync(CurrentUserId, cancellationToken);
      if (account == null) return BadRequest(NotAccountHolder);

      // The account's email goes to the service with its id, and the returned enrolment data is
      // passed to the client unchanged.
      var result = await twoFactor.BeginEnrollmentAsync("renvovex.assess", account.Id, account.Email, cancellationToken);
      return Ok(result);
   }

   [HttpPost("confirm")]
   public async Task<IActionResult> Confirm(ConfirmEnrollmentRequest request, CancellationToken cancellationToken)
   {
      var account = await auth.FindAccountForUserAsync(CurrentUserId, cancellationToken);
      if (account == null) return BadRequest(NotAccountHolder);

      // The client sends back the PendingToken together with a code, and both go to the service as
      // they came.
      var result = await twoFactor.ConfirmEnrollmentAsync(
         "renvovex.assess", account.Id, request.PendingToken, request.Code, cancellationToken);
      return !result.Succeeded ? BadRequest(new { errors = result.Errors }) : Ok(result.Data);
   }

   [HttpPost("disable")]
   [TwoFactorRateLimit]
   public async Task<IActionResult> Disable(TwoFactorReauthRequest request, CancellationToken cancellationToken)
   {
      var account = await auth.FindAccountForUserAsync(CurrentUserId, cancellationToken);
      if (account == null) return BadRequest(NotAccountHolder);

      // The password is checked before anything else, so a wrong password fails without reading or
      // changing the two-factor state.
      if (!auth.VerifyPassword(account, request.Password))
         return BadRequest(new { errors = new[] { "Incorrect password." } });

      var status = await twoFactor.GetStatusAsync("renvovex.assess", account.Id, cancellationToken);
      // Even with a correct password and code, an account whose two-factor is required cannot turn
      // it off here; this check runs first, so DisableAsync is never called for such an account.
      if (status.Required)
         return BadRequest(new { errors = new[] { "Two-factor is required for your account and cannot be turned off. Ask an owner to change this." } });

      var result = await twoFactor.DisableAsync("renvovex.assess", account.Id, request.Code, cancellationToken);
      return result.Succeeded ? NoContent() : BadRequest(new { errors = result.Errors });
   }

   [HttpPost("recovery-codes/regenerate")]
   [TwoFactorRateLimit]
   public async Task<IActionResult> RegenerateRecoveryCodes(TwoFactorReauthRequest request, CancellationToken cancellationToken)
   {
      var account = await auth.FindAccountForUserAsync(CurrentUserId, cancellationToken);
      if (account == null) return BadRequest(NotAccountHolder);

      if (!auth.VerifyPassword(account, request.Password))
         return BadRequest(new { errors = new[] { "Incorrect password." } });

      var result = await twoFactor.RegenerateRecoveryCodesAsync("renvovex.assess", account.Id, request.Code, cancellationToken);
      // On success the new codes are wrapped as {recoveryCodes: [...]}.
      return !result.Succeeded ? BadRequest(new { errors = result.Errors }) : Ok(new { recoveryCodes = result.Data });
   }
}
