/*
 * Gives school users the bank list and account name lookups they need before making a transfer.
 * Both actions check school access and require payments.manage, then forward the query values
 * unchanged to IPaymentService. Neither action uses schoolId beyond the access check.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Common;
using EvvoRix.Payments;

namespace RennoRex.Controllers.School;

[Route("school/{schoolId:guid}/transfers/lookup")]
public class SchoolTransferLookupController : SchoolScopedControllerBase
{
    /// <summary>
    /// Payment provider abstraction; lookups here are not scoped to the school.
    /// </summary>
    private readonly IPaymentService _payments;

    public SchoolTransferLookupController(IPaymentService payments)
    {
        _payments = payments;
    }

    /// <summary>
    /// Banks and mobile-wallet providers. Requires payments.manage.
    /// </summary>
    [HttpGet("banks")]
    [HasPermission("payments.manage")]
    public async Task<IActionResult> ListBanks(
        Guid schoolId,
        [FromQuery] string type,
        CancellationToken cancellationToken)
    {
        var guard = CheckSchoolAccess(schoolId);
        if (guard is not null) return guard;

        // The type query value is forwarded as given; filtering by type is left to the payment
        // service.
        var banks = await _payments.ListBanksAsync(type, cancellationToken);
        return Ok(banks);
    }

    /// <summary>
    /// Account name-enquiry for a bank code and account number.
    /// </summary>
    [HttpGet("resolve")]
    [HasPermission("payments.manage")]
    public async Task<IActionResult> ResolveAccount(
        Guid schoolId,
        [FromQuery] string bankCode,
        [FromQuery] string accountNumber,
        CancellationToken cancellationToken)
    {
        var guard = CheckSchoolAccess(schoolId);
        if (guard is not null) return guard;

        // bankCode and accountNumber go straight to the provider; no format check happens here.
        var result = await _payments.ResolveAccountAsync(bankCode, accountNumber, cancellationToken);
        // On failure, the single provider message is wrapped in an errors array so it matches the
        // { errors } shape used by the other school controllers.
        return result.Success
            ? Ok(result)
            : BadRequest(new { errors = new[] { result.Message } });
    }
}
