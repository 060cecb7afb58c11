/*
 * Lets platform staff review payout merchant applications: list and page them, open one, download
 * an uploaded document, then verify, change the disbursement account, reject, or reset
 * verification. Access is set per action rather than on the class. Reads need payout-accounts.view
 * and changes need payout-accounts.manage. Reset needs AuthorizePlatform plus an owner claim
 * checked in code. Each write records the caller's email claim as the actor and maps a failed
 * service result to 400 with its errors.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Payments;
using RalleTo.Domain.Enums;

namespace RennoRex.Controllers.Platform;

/// <summary>
/// Backs the Hubtel module: list/view Hubtel merchant applications, download the uploaded
/// documents, then approve (verify), update the disbursement account, reject, or reset them.
/// </summary>
[ApiController]
[Route("platform/hubtel-accounts")]
public class PlatformHubtelAccountsController : ControllerBase
{
    private readonly IHubtelAccountService _hubtelAccounts;

    public PlatformHubtelAccountsController(IHubtelAccountService hubtelAccounts) => _hubtelAccounts = hubtelAccounts;

    /// <summary>
    /// Returns null when the caller may proceed and a 403-style Forbid result otherwise, so callers
    /// can return the result directly.
    /// </summary>
    private IActionResult? RequireOwner()
    {
        // The claim must equal "true" ignoring case, so "True" passes. A missing claim gives null,
        // which never matches and is therefore forbidden.
        var isOwner = string.Equals(User.FindFirstValue("platform_is_owner"), "true", StringComparison.OrdinalIgnoreCase);
        return isOwner ? null : Forbid();
    }

    [HttpGet]
    [HasPlatformPermission("payout-accounts.view")]
    public async Task<IActionResult> GetAll([FromQuery] HubtelAccountStatus? status, [FromQuery] int page = 1, [FromQuery] int pageSize = 20, CancellationToken cancellationToken = default)
    {
        // Page and pageSize default to 1 and 20 and reach the service without checks here. An
        // omitted status arrives as null.
        var result = await _hubtelAccounts.GetAllAsync(status, page, pageSize, cancellationToken);
        return Ok(result);
    }

    [HttpGet("{id:guid}")]
    [HasPlatformPermission("payout-accounts.view")]
    public async Task<IActionResult> GetById(Guid id, CancellationToken cancellationToken)
    {
        var account = await _hubtelAccounts.GetByIdAsync(id, cancellationToken);
        return account == null ? NotFound() : Ok(account);
    }

    [HttpGet("{id:guid}/documents/{docType}")]
    [HasPlatformPermission("payout-accounts.view")]
    public async Task<IActionResult> GetDocument(Guid id, string docType, CancellationToken cancellationToken)
    {
        // The document type is a free route segment passed straight to the service. A null result,
        // for any reason, becomes 404.
        var document = await _hubtelAccounts.DownloadDocumentAsync(id, docType, cancellationToken);
        if (document == null) return NotFound();
        // Passing a file name makes the response a download with that name rather than inline
        // content.
        return File(document.Bytes, document.ContentType, document.FileName);
    }

    [HttpPost("{id:guid}/verify")]
    [HasPlatformPermission("payout-accounts.manage")]
    public async Task<IActionResult> Verify(Guid id, VerifyHubtelAccountRequest request, CancellationToken cancellationToken)
    {
        // Falls back to a fixed label when the token has no email claim, so the service always
        // receives an actor string.
        var reviewedBy = User.FindFirstValue(ClaimTypes.Email) ?? "A platform admin";
        var result = await _hubtelAccounts.VerifyAsync(id, request, reviewedBy, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("{id:guid}/disbursement-account")]
    [HasPlatformPermission("payout-accounts.manage")]
    public async Task<IActionResult> UpdateDisbursementAccount(Guid id, UpdateDisbursementAccountRequest request, CancellationToken cancellationToken)
    {
        var performedBy = User.FindFirstValue(ClaimTypes.Email) ?? "A platform admin";
        var result = await _hubtelAccounts.UpdateDisbursementAccountAsync(id, request, performedBy, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("{id:guid}/reject")]
    [HasPlatformPermission("payout-accounts.manage")]
    public async Task<IActionResult> Reject(Guid id, RejectHubtelAccountRequest request, CancellationToken cancellationToken)
    {
        var reviewedBy = User.FindFirstValue(ClaimTypes.Email) ?? "A platform admin";
        // Only the reason is taken from the request body; the rest of it is not passed on.
        var result = await _hubtelAccounts.RejectAsync(id, request.Reason, reviewedBy, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("{id:guid}/reset-verification")]
    [AuthorizePlatform]
    public async Task<IActionResult> ResetVerification(Guid id, ResetHubtelVerificationRequest request, CancellationToken cancellationToken)
    {
        // The owner check runs before any other work, so a non-owner never reaches the service
        // even though AuthorizePlatform has passed.
        var denied = RequireOwner();
        if (denied != null) return denied;

        var performedBy = User.FindFirstValue(ClaimTypes.Email) ?? "A platform admin";
        var result = await _hubtelAccounts.ResetVerificationAsync(id, request.Reason, performedBy, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }
}
