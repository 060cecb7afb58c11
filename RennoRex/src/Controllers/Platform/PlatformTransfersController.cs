/*
 * Lets holders of transfers.manage list pending school transfer requests, inspect one and execute
 * it. Execution is further gated by RequireOwnerReauthAsync, which checks in this order: the owner
 * claim, a GUID admin id, a password that validates against the token's email, and then a current
 * two-factor code. Only when it returns null does ExecuteRequestAsync run, with the caller's email
 * as actor and the request's verification note.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Common;
using RalleTo.Application.Payments;
using RalleTo.Application.PlatformAdmins;
using RalleTo.Application.TwoFactor;

namespace RennoRex.Controllers.Platform;

[ApiController]
[Route("platform/transfers")]
[RennoRex.Authorization.HasPlatformPermission("transfers.manage")]
public class PlatformTransfersController : ControllerBase
{
    private readonly ISchoolTransferService _transfers;
    private readonly ITwoFactorService _twoFactor;
    private readonly IPlatformAdminService _platformAdmins;

    public PlatformTransfersController(
        ISchoolTransferService transfers, ITwoFactorService twoFactor,
        IPlatformAdminService platformAdmins)
    {
        _transfers = transfers;
        _twoFactor = twoFactor;
        _platformAdmins = platformAdmins;
    }

    /// <summary>
    /// Owner-only (<i>beyond</i> holding the transfers.manage
    /// permission) re-authentication for execute: confirms the password,
    /// then the current two-factor code.
    /// </summary>
    private async Task<IActionResult?> RequireOwnerReauthAsync(
        TwoFactorReauthRequest request, CancellationToken cancellationToken)
    {
        // Each check returns early, so a non-owner gets 403 before any password or code is
        // checked.
        if (!string.Equals(User.FindFirstValue("platform_is_owner"), "true", StringComparison.OrdinalIgnoreCase))
            return Forbid();

        // The id is needed for the two-factor check, and a missing or non-GUID NameIdentifier is
        // treated as forbidden rather than as a bad request.
        if (!Guid.TryParse(User.FindFirstValue(ClaimTypes.NameIdentifier), out var adminId))
            return Forbid();

        // The signed-in account's email, read straight off the token.
        var email = User.FindFirstValue(ClaimTypes.Email);

        // A missing email claim and a null credential result both produce the same "Incorrect
        // password." response.
        if (email is null || await _platformAdmins.ValidateCredentialsAsync(email, request.Password, cancellationToken) is null)
            return BadRequest(new { errors = new[] { "Incorrect password." } });

        // The code is verified against the token's admin id under a fixed scope string, and any
        // failure returns the verifier's errors with 400.
        var verified = await _twoFactor.VerifyCurrentCodeAsync("renvovex.console", adminId, request.Code, cancellationToken);

        return verified.Succeeded
            ? null
            : BadRequest(new { verified.Errors });
    }

    /// <summary>
    /// Reads only the Email claim and falls back to a fixed label when it is absent.
    /// </summary>
    private string CurrentActor => User.FindFirstValue(ClaimTypes.Email) ?? "A platform admin";

    [HttpGet]
    public async Task<IActionResult> GetPending(
        [FromQuery] int page = 1, [FromQuery] int pageSize = 20,
        CancellationToken cancellationToken = default)
    {
        var result = await _transfers.GetPendingRequestsAsync(page, pageSize, cancellationToken);
        return Ok(result);
    }

    /// <summary>Full detail for verifying a request.</summary>
    [HttpGet("{id:guid}")]
    public async Task<IActionResult> GetDetail(Guid id, CancellationToken cancellationToken)
    {
        var result = await _transfers.GetRequestDetailAsync(id, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : NotFound(new { result.Errors });
    }

    [HttpPost("{id:guid}/execute")]
    public async Task<IActionResult> Execute(Guid id, ExecuteTransferRequest request, CancellationToken cancellationToken)
    {
        // Copies the password and code from the execute request into the reauth shape, and the
        // transfer runs only after every check passes.
        var blocked = await RequireOwnerReauthAsync(new TwoFactorReauthRequest { Password = request.Password, Code = request.Code }, cancellationToken);
        if (blocked is not null) return blocked;

        var result = await _transfers.ExecuteRequestAsync(id, CurrentActor, request.VerificationNote, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { result.Errors });
    }
}
