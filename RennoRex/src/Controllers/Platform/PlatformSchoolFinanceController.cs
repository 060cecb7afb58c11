/*
 * Shows one school's finances, with the school id taken from the route, to holders of
 * schools.view: its wallet balance, incoming wallet ledger and outgoing transfer requests. The
 * balance also requires the platform_is_owner claim to equal "true", ignoring case, and returns
 * 403 otherwise. The two paged lists need only the class permission and read from separate wallet
 * and transfer services.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Common;
using RalleTo.Application.Payments;

namespace RennoRex.Controllers.Platform;

[ApiController]
[Route("platform/schools/{schoolId:guid}/finance")]
[RennoRex.Authorization.HasPlatformPermission("schools.view")]
public class PlatformSchoolFinanceController : ControllerBase
{
    private readonly ISchoolWalletService _wallet;
    private readonly ISchoolTransferService _transfers;

    public PlatformSchoolFinanceController(ISchoolWalletService wallet, ISchoolTransferService transfers)
    {
        _wallet = wallet;
        _transfers = transfers;
    }

    /// <summary>A school's wallet balance at Renvovex (owner-only).</summary>
    [HttpGet("wallet-balance")]
    public async Task<IActionResult> GetWalletBalance(Guid schoolId, CancellationToken cancellationToken)
    {
        // A missing claim gives null, which never equals "true", so tokens without the owner flag
        // are refused.
        if (!string.Equals(User.FindFirstValue("platform_is_owner"), "true", StringComparison.OrdinalIgnoreCase))
            return Forbid();

        return Ok(await _wallet.GetBalanceAsync(schoolId, cancellationToken));
    }

    /// <summary>A school's incoming wallet ledger.</summary>
    [HttpGet("incoming")]
    public async Task<IActionResult> GetIncoming(
        Guid schoolId,
        [FromQuery] int page = 1, [FromQuery] int pageSize = 20,
        CancellationToken cancellationToken = default)
        => Ok(await _wallet.GetLedgerAsync(schoolId, page, pageSize, cancellationToken));

    /// <summary>A school's outgoing transfer requests.</summary>
    [HttpGet("outgoing")]
    public async Task<IActionResult> GetOutgoing(
        Guid schoolId,
        [FromQuery] int page = 1, [FromQuery] int pageSize = 20,
        CancellationToken cancellationToken = default)
        => Ok(await _transfers.GetSchoolRequestsAsync(schoolId, page, pageSize, cancellationToken));
}
