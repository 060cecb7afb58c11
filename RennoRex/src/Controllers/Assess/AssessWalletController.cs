/*
 * Exposes the school's payments, receipts, refunds, wallet and withdrawals, each call scoped by
 * CurrentOrganizationId and delegated to the payment, report or step-up service. Every action
 * except the per-sitting payment list needs assess.manage. Saving the payout account and
 * withdrawing run in two steps: BeginStepUp starts a challenge for an action, then the saving call
 * must pass VerifyAsync with the code before the payment service is touched. Service failures come
 * back as 400 with both the first error and the full list.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Assess;

namespace RennoRex.Controllers.Assess;

/// <summary>
/// The money side: who has paid, their wallet and what is owed, refunds, and withdrawals.
/// Everything here is scoped to the signed-in user's school.
/// </summary>
[Route("assess")]
public class AssessWalletController(
   IAssessPaymentService payments,
   IAssessPaymentReportService report,
   IAssessStepUpService stepUp) : AssessScopedControllerBase
{
   /// <summary>The school's payments, filtered and paged.</summary>
   [HttpGet("payments")]
   [RennoRex.Authorization.HasPermission("assess.manage")]
   public async Task<IActionResult> Payments(
      [FromQuery] string? status,
      [FromQuery] Guid? sittingId,
      [FromQuery] Guid? eventId,
      [FromQuery] string? search,
      [FromQuery] DateTimeOffset? from,
      [FromQuery] DateTimeOffset? to,
      [FromQuery] int page = 1,
      [FromQuery] int pageSize = 50,
      CancellationToken cancellationToken = default)
   {
      // The query values go to the report service unchanged; page and pageSize default to 1 and 50
      // and are not bounded here.
      var data = await report.ListAsync(CurrentOrganizationId,
         new AssessPaymentReportQuery
         {
            Status = status, SittingId = sittingId, EventId = eventId,
            Search = search, From = from, To = to, Page = page, PageSize = pageSize
         }, cancellationToken);
      return Ok(data);
   }

   [HttpGet("payments/{paymentId:guid}/receipt")]
   [RennoRex.Authorization.HasPermission("assess.manage")]
   public async Task<IActionResult> Receipt(Guid paymentId, CancellationToken cancellationToken)
   {
      var pdf = await report.ReceiptPdfAsync(CurrentOrganizationId, paymentId, cancellationToken);
      // A null result from the report service becomes a 404; otherwise the bytes are sent as
      // application/pdf under the service's file name.
      return pdf == null
         ? NotFound(new { errors = new[] { "There is no receipt for this payment." } })
         : File(pdf.Value.Content, "application/pdf", pdf.Value.FileName);
   }

   [HttpGet("payments/activity")]
   [RennoRex.Authorization.HasPermission("assess.manage")]
   public async Task<IActionResult> Activity(
      [FromQuery] int page = 1, [FromQuery] int pageSize = 50, CancellationToken cancellationToken = default)
   {
      var data = await report.ActivityAsync(CurrentOrganizationId, page, pageSize, cancellationToken);
      return Ok(data);
   }

   [HttpGet("sittings/{sittingId:guid}/payments")]
   [RennoRex.Authorization.HasPermission("assess.view")]
   public async Task<IActionResult> SittingPayments(Guid sittingId, CancellationToken cancellationToken)
   {
      // Readable with assess.view alone, unlike the other payment endpoints, which need
      // assess.manage.
      var result = await payments.SittingPaymentsAsync(CurrentOrganizationId, sittingId, cancellationToken);
      return Respond(result);
   }

   [HttpPost("payments/{paymentId:guid}/refund")]
   [RennoRex.Authorization.HasPermission("assess.manage")]
   public async Task<IActionResult> Refund(Guid paymentId, CancellationToken cancellationToken)
   {
      // The signed-in user's name, or "Unknown" when the identity has none, goes to the service as
      // the actor.
      var result = await payments.RefundAsync(CurrentOrganizationId, paymentId, User.Identity?.Name ?? "Unknown", cancellationToken);
      return Respond(result);
   }

   [HttpPost("wallet/terms")]
   [RennoRex.Authorization.HasPermission("assess.manage")]
   public async Task<IActionResult> AcceptTerms(CancellationToken cancellationToken)
   {
      var result = await payments.AcceptTermsAsync(CurrentOrganizationId, User.Identity?.Name ?? "Unknown", cancellationToken);
      return !result.Succeeded
         ? BadRequest(new { error = result.Errors.FirstOrDefault(), errors = result.Errors })
         : NoContent();
   }

   [HttpGet("wallet")]
   [RennoRex.Authorization.HasPermission("assess.manage")]
   public async Task<IActionResult> Wallet(CancellationToken cancellationToken)
   {
      var data = await payments.WalletAsync(CurrentOrganizationId, cancellationToken);
      return Ok(data);
   }

   [HttpGet("wallet/banks")]
   [RennoRex.Authorization.HasPermission("assess.manage")]
   public async Task<IActionResult> Banks([FromQuery] string? kind, CancellationToken cancellationToken)
   {
      // With no kind in the query, the bank list requested is "MobileMoney".
      var banks = await payments.BanksAsync(kind ?? "MobileMoney", cancellationToken);
      return Ok(banks);
   }

   [HttpPost("wallet/step-up")]
   [RennoRex.Authorization.HasPermission("assess.manage")]
   [RennoRex.RateLimiting.TwoFactorRateLimit]
   public async Task<IActionResult> BeginStepUp(AssessStepUpRequest request, CancellationToken cancellationToken)
   {
      // IsDefined is needed because Enum.TryParse also accepts numeric strings, so "99" would
      // parse to an undefined value; names match regardless of case.
      if (!Enum.TryParse<AssessStepUpAction>(request.Action, true, out var action) || !Enum.IsDefined(action))
         return BadRequest(new { errors = new[] { "Unknown action." } });

      // The amount goes through AssessMoney.ToMinor here, the same conversion Withdraw applies
      // before VerifyAsync, so both steps see it in one form.
      var result = await stepUp.BeginAsync(
         CurrentOrganizationId, CurrentUserId, action,
         AssessMoney.ToMinor(request.Amount), request.Payout, cancellationToken);
      return !result.Succeeded
         ? BadRequest(new { error = result.Errors.FirstOrDefault(), errors = result.Errors })
         : Ok(result.Data);
   }

   [HttpPut("wallet/payout-account")]
   [RennoRex.Authorization.HasPermission("assess.manage")]
   [RennoRex.RateLimiting.TwoFactorRateLimit]
   public async Task<IActionResult> SavePayoutAccount(SaveAssessPayoutAccountRequest request, CancellationToken cancellationToken)
   {
      // The payout account is always sensitive — it is where the money goes — so it always needs a code.
      var verified = await stepUp.VerifyAsync(
         CurrentOrganizationId, CurrentUserId, AssessStepUpAction.PayoutAccount, 0, request, request.StepUpCode, cancellationToken);
      // Here the amount is 0 and the whole request is handed to the check, unlike Withdraw, which
      // passes an amount and no payload. challengeRequired: true marks a failed step-up check,
      // distinct from a later save error from Respond, which lacks that flag.
      if (!verified.Succeeded)
         return BadRequest(new { error = verified.Errors.FirstOrDefault(), errors = verified.Errors, challengeRequired = true });

      var result = await payments.SavePayoutAccountAsync(CurrentOrganizationId, request, cancellationToken);
      return Respond(result);
   }

   [HttpPost("wallet/withdrawals")]
   [RennoRex.Authorization.HasPermission("assess.manage")]
   [RennoRex.RateLimiting.TwoFactorRateLimit]
   public async Task<IActionResult> Withdraw(RequestAssessWithdrawalRequest request, CancellationToken cancellationToken)
   {
      // The amount is verified in its ToMinor form, but RequestWithdrawalAsync below receives
      // request.Amount as sent; the withdrawal is requested only after this check succeeds.
      var verified = await stepUp.VerifyAsync(
         CurrentOrganizationId, CurrentUserId, AssessStepUpAction.Withdrawal, AssessMoney.ToMinor(request.Amount), null, request.StepUpCode, cancellationToken);
      if (!verified.Succeeded)
         return BadRequest(new { error = verified.Errors.FirstOrDefault(), errors = verified.Errors, challengeRequired = true });

      var result = await payments.RequestWithdrawalAsync(
         CurrentOrganizationId, CurrentUserId, User.Identity?.Name ?? "Unknown", request.Amount, cancellationToken);
      return Respond(result);
   }

   /// <summary>
   /// On failure, error carries the first message, or null if the list is empty, and errors carries
   /// the full list; on success the data returns with 200.
   /// </summary>
   private IActionResult Respond<T>(RalleTo.Application.Common.Result<T> result)
      => !result.Succeeded
         ? BadRequest(new { error = result.Errors.FirstOrDefault(), errors = result.Errors })
         : Ok(result.Data);
}
