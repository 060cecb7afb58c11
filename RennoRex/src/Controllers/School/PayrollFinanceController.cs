/*
 * Exposes school-scoped HTTP endpoints for payroll money handling: reading balances and a paged
 * transaction log, refreshing pending statuses, moving funds from collection to disbursement,
 * sending to mobile money or bank accounts, and managing saved recipients. Each money-moving
 * operation is split into two calls. A request-code endpoint asks the confirmation service for a
 * code tied to a SHA-256 hash of the payload, and a confirm endpoint recomputes that hash from its
 * own body, verifies the code with it, and only then calls the finance service. Every action first
 * runs CheckSchoolAccess and returns early when that yields a result, and most actions turn a
 * failed service result into a 400 carrying the service's errors.
 */
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Common;
using RalleTo.Application.Payments;
using RalleTo.Application.Payroll;
using RalleTo.Domain.Enums;

namespace RennoRex.Controllers.School;

/// <summary>
/// School payroll finance features powered by Hubtel (distinct from PayRoll Runs).
/// Collections → disbursement balance moves, MoMo / bank transfers, and transaction log.
/// </summary>
[Route("school/{schoolId:guid}/payroll/finance")]
[RequireFeature(SchoolFeature.Payroll)]
public class PayrollFinanceController : SchoolScopedControllerBase
{
    /// <summary>
    /// Injected services are the controller's only fields; the acting user comes from the base
    /// class's CurrentActor and CurrentActorName on each call.
    /// </summary>
    private readonly IHubtelFinanceService _finance;
    private readonly IHubtelSavedRecipientService _recipients;
    private readonly IPayrollActionConfirmationService _confirmation;

    public PayrollFinanceController(
        IHubtelFinanceService finance,
        IHubtelSavedRecipientService recipients,
        IPayrollActionConfirmationService confirmation)
    {
        _finance = finance;
        _recipients = recipients;
        _confirmation = confirmation;
    }

    /// <summary>
    /// Builds the payload fingerprint shared by each request-code/confirm pair by joining channel,
    /// account, Money.ToMinor of the amount and description with '|' in that fixed order. A null
    /// description interpolates as empty text, so null and "" give the same hash.
    /// Convert.ToHexString yields 64 uppercase hex characters for the 32-byte digest. Reordering
    /// the fields or changing the separator would make codes requested before the change stop
    /// matching.
    /// </summary>
    private static string TransferPayloadHash(
        string channel,
        string account,
        decimal amountMajor,
        string? description) =>
        Convert.ToHexString(SHA256.HashData(
            Encoding.UTF8.GetBytes($"{channel}|{account}|{Money.ToMinor(amountMajor)}|{description}")));

    [HttpGet("balances")]
    [HasPermission("payroll.view")]
    public async Task<IActionResult> GetBalances(Guid schoolId, CancellationToken cancellationToken)
    {
        // CheckSchoolAccess returns a result only when the caller must be turned away; the
        // property pattern returns it before any service is touched.
        if (CheckSchoolAccess(schoolId) is { } a) return a;
        var result = await _finance.GetBalancesAsync(schoolId, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpGet("log")]
    [HasPermission("payroll.view")]
    public async Task<IActionResult> GetLog(
        Guid schoolId,
        [FromQuery] int page,
        [FromQuery] int pageSize,
        CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } a) return a;
        // Omitted int query values bind to 0, so a missing page becomes 1 and a missing pageSize
        // becomes 20; negative values are forwarded unchanged.
        var result = await _finance.GetLogAsync(schoolId, page == 0 ? 1 : page, pageSize == 0 ? 20 : pageSize, cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// Only payroll.view is required here, unlike the disbursing actions, so viewers can trigger
    /// the status refresh.
    /// </summary>
    [HttpPost("log/refresh-status")]
    [HasPermission("payroll.view")]
    public async Task<IActionResult> RefreshLogStatus(Guid schoolId, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } a) return a;
        var result = await _finance.RefreshPendingStatusesAsync(schoolId, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("transfer-to-disbursement/request-code")]
    [HasPermission("payroll.disburse")]
    public async Task<IActionResult> RequestTransferToDisbursementCode(
        Guid schoolId,
        TransferToDisbursementRequest request,
        CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } a) return a;
        // An internal move has no external channel or account, so fixed labels fill those slots;
        // TransferToDisbursement must use the identical labels or its hash will not match this
        // one.
        var hash = TransferPayloadHash("internal", "collection-to-disbursement", request.AmountMajor, request.Description);
        // Null is passed as the target id, so apart from the school the request-specific inputs
        // are the action kind and the hash.
        var sent = await _confirmation.RequestCodeAsync(
            schoolId, PayrollConfirmationAction.TransferToDisbursement, null, cancellationToken, hash);
        // Success answers with an empty 200; the code itself is never placed in the response.
        return sent.Succeeded ? Ok() : BadRequest(new { errors = sent.Errors });
    }

    [HttpPost("transfer-to-disbursement")]
    [HasPermission("payroll.disburse")]
    public async Task<IActionResult> TransferToDisbursement(
        Guid schoolId,
        TransferToDisbursementConfirmedRequest request,
        CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } a) return a;
        // Recomputed from the confirmed request's own amount and description, so any change to
        // these fields between the two calls yields a different hash.
        var hash = TransferPayloadHash("internal", "collection-to-disbursement", request.AmountMajor, request.Description);
        var verified = await _confirmation.VerifyCodeAsync(
            schoolId, PayrollConfirmationAction.TransferToDisbursement, null, request.Code, cancellationToken, hash);
        // A failed verification returns before the finance service is called, so no money moves
        // without a verified code.
        if (!verified.Succeeded) return BadRequest(new { errors = verified.Errors });
        // The whole confirmed request, including its code, is forwarded together with the acting
        // user's id and name.
        var result = await _finance.TransferToDisbursementAsync(schoolId, request, CurrentActor, CurrentActorName, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("send-momo/request-code")]
    [HasPermission("payroll.disburse")]
    public async Task<IActionResult> RequestSendMomoCode(
        Guid schoolId,
        SendMomoRequest request,
        CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } a) return a;
        // Channel and recipient number occupy the hashed channel and account slots, so changing
        // the destination after requesting a code changes the hash.
        var hash = TransferPayloadHash(request.Channel, request.RecipientMsisdn, request.AmountMajor, request.Description);
        var sent = await _confirmation.RequestCodeAsync(
            schoolId, PayrollConfirmationAction.SendMomo, null, cancellationToken, hash);
        return sent.Succeeded ? Ok() : BadRequest(new { errors = sent.Errors });
    }

    [HttpPost("send-momo")]
    [HasPermission("payroll.disburse")]
    public async Task<IActionResult> SendMomo(
        Guid schoolId,
        SendMomoConfirmedRequest request,
        CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } a) return a;
        // Uses the same fields in the same order as RequestSendMomoCode; the two calls must stay
        // in step.
        var hash = TransferPayloadHash(request.Channel, request.RecipientMsisdn, request.AmountMajor, request.Description);
        var verified = await _confirmation.VerifyCodeAsync(
            schoolId, PayrollConfirmationAction.SendMomo, null, request.Code, cancellationToken, hash);
        if (!verified.Succeeded) return BadRequest(new { errors = verified.Errors });
        // The call runs only after the SendMomo verification above has succeeded.
        var result = await _finance.SendMoneyAsync(
            schoolId,
            request,
            actor: CurrentActor,
            actorName: CurrentActorName,
            cancellationToken: cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("send-bank/request-code")]
    [HasPermission("payroll.disburse")]
    public async Task<IActionResult> RequestSendToBankCode(
        Guid schoolId,
        SendToBankTransferRequest request,
        CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } a) return a;
        // The bank code takes the channel slot and the account number the account slot.
        var hash = TransferPayloadHash(request.BankCode, request.BankAccountNumber, request.AmountMajor, request.Description);
        var sent = await _confirmation.RequestCodeAsync(
            schoolId, PayrollConfirmationAction.SendToBank, null, cancellationToken, hash);
        return sent.Succeeded ? Ok() : BadRequest(new { errors = sent.Errors });
    }

    [HttpPost("send-bank")]
    [HasPermission("payroll.disburse")]
    public async Task<IActionResult> SendToBank(
        Guid schoolId,
        SendToBankConfirmedRequest request,
        CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } a) return a;
        // Uses the same fields in the same order as RequestSendToBankCode, so the verified code
        // and the transfer describe the same destination and amount.
        var hash = TransferPayloadHash(request.BankCode, request.BankAccountNumber, request.AmountMajor, request.Description);
        var verified = await _confirmation.VerifyCodeAsync(
            schoolId, PayrollConfirmationAction.SendToBank, null, request.Code, cancellationToken, hash);
        if (!verified.Succeeded) return BadRequest(new { errors = verified.Errors });
        var result = await _finance.SendToBankAsync(
            schoolId,
            request,
            actor: CurrentActor,
            actorName: CurrentActorName,
            cancellationToken: cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    /// <summary>
    /// Listing recipients needs payroll.disburse, not payroll.view, because the list feeds the
    /// sending actions.
    /// </summary>
    [HttpGet("recipients")]
    [HasPermission("payroll.disburse")]
    public async Task<IActionResult> GetRecipients(
        Guid schoolId,
        [FromQuery] HubtelRecipientKind? kind,
        CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } a) return a;
        // A missing kind binds to null and is forwarded as is.
        var rows = await _recipients.GetAllAsync(schoolId, kind, cancellationToken);
        return Ok(rows);
    }

    [HttpPost("recipients")]
    [HasPermission("payroll.disburse")]
    public async Task<IActionResult> CreateRecipient(
        Guid schoolId,
        CreateHubtelSavedRecipientRequest request,
        CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } a) return a;
        // The current actor is passed along with the new recipient's details.
        var result = await _recipients.CreateAsync(schoolId, request, CurrentActor, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpDelete("recipients/{recipientId:guid}")]
    [HasPermission("payroll.disburse")]
    public async Task<IActionResult> DeleteRecipient(
        Guid schoolId,
        Guid recipientId,
        CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } a) return a;
        var result = await _recipients.DeleteAsync(schoolId, recipientId, cancellationToken);
        // A successful delete answers 204 with no body.
        return result.Succeeded ? NoContent() : BadRequest(new { errors = result.Errors });
    }
}
