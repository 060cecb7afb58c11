/*
 * Gives holders of payout-accounts.view read-only access to payout accounts: a paged list and a
 * lookup by id. A failed list result becomes 400 and a failed lookup becomes 404, both with the
 * service's errors under an Errors property.
 */
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Platform;

namespace RennoRex.Controllers.Platform;

[ApiController]
[Route("platform/payout-accounts")]
[RennoRex.Authorization.HasPlatformPermission("payout-accounts.view")]
public class PlatformPayoutAccountsController : ControllerBase
{
    private readonly IPlatformPayoutAccountService _accounts;

    public PlatformPayoutAccountsController(IPlatformPayoutAccountService accounts)
    {
        _accounts = accounts;
    }

    [HttpGet]
    public async Task<IActionResult> GetAll(
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 20,
        CancellationToken cancellationToken = default)
    {
        var result = await _accounts.GetAllAsync(page, pageSize, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { result.Errors });
    }

    /// <summary>
    /// The id route segment has no guid constraint, so any string reaches the service.
    /// </summary>
    [HttpGet("{id}")]
    public async Task<IActionResult> GetById(string id, CancellationToken cancellationToken)
    {
        var result = await _accounts.GetByIdAsync(id, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : NotFound(new { result.Errors });
    }
}
