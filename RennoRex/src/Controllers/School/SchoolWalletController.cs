/*
 * Exposes read-only views of a school's wallet (balance, ledger entries and activity) under a
 * school-scoped route, each gated by the payments.manage permission. Every action first asks the
 * inherited CheckSchoolAccess for a blocking result and returns it unchanged when it is non-null,
 * so the wallet service is reached only for schools that pass that check.
 */
using RennoRex.Authorization;
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Payments;

namespace RennoRex.Controllers.School;

[Route("school/{schoolId:guid}/wallet")]
public class SchoolWalletController : SchoolScopedControllerBase
{
    private readonly ISchoolWalletService _wallet;

    public SchoolWalletController(ISchoolWalletService wallet)
    {
        _wallet = wallet;
    }

    [HttpGet("balance")]
    [HasPermission("payments.manage")]
    public async Task<IActionResult> GetBalance(Guid schoolId, CancellationToken cancellationToken)
    {
        var accessResult = CheckSchoolAccess(schoolId);
        if (accessResult != null) return accessResult;

        var balance = await _wallet.GetBalanceAsync(schoolId, cancellationToken);
        return Ok(balance);
    }

    [HttpGet("entries")]
    [HasPermission("payments.manage")]
    public async Task<IActionResult> GetEntries(Guid schoolId, [FromQuery] int page, [FromQuery] int pageSize, CancellationToken cancellationToken)
    {
        var accessResult = CheckSchoolAccess(schoolId);
        if (accessResult != null) return accessResult;

        // An omitted page or pageSize binds to 0 and is swapped for 1 and 20, so ?pageSize=0 also
        // becomes 20, while negative values pass through as sent.
        var result = await _wallet.GetLedgerAsync(schoolId, page == 0 ? 1 : page, pageSize == 0 ? 20 : pageSize, cancellationToken);
        return Ok(result);
    }

    [HttpGet("activity")]
    [HasPermission("payments.manage")]
    public async Task<IActionResult> GetActivity(Guid schoolId, [FromQuery] int page, [FromQuery] int pageSize, CancellationToken cancellationToken)
    {
        var accessResult = CheckSchoolAccess(schoolId);
        if (accessResult != null) return accessResult;

        // Same zero-to-default paging as the ledger endpoint: 0 becomes page 1 or a page size of
        // 20.
        var result = await _wallet.GetActivityAsync(schoolId, page == 0 ? 1 : page, pageSize == 0 ? 20 : pageSize, cancellationToken);
        return Ok(result);
    }
}
