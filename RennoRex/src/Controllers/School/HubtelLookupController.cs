using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.HubtelBankChannels;
using RalleTo.Domain.Enums;

namespace RennoRex.Controllers.School;

/// <summary>
/// Hubtel bank-channel + payout-account lookup. Two responsibilities:
///
///   1. Directory reads (banks list, mobile-money channels list) for the
///      admin's bank/MoMo dropdowns.
///   2. Pre-flight account validation: a school captures account details
///      in the UI and the backend verifies them with Hubtel, surfacing the
///      result to the school admin for confirm-before-payout.
///
/// All endpoints are gated on <c>RequireFeature(FeeManagement)</c>.
/// </summary>
[Route("school/{schoolId:guid}/hubtel")]
[RequireFeature(SchoolFeature.FeeManagement)]
public class HubtelLookupController : SchoolScopedControllerBase
{
    private readonly IHubtelBankChannelService _channels;
    private readonly RalleTo.Application.Payments.IHubtelPayoutVerificationService _verification;

    public HubtelLookupController(
        IHubtelBankChannelService channels,
        RalleTo.Application.Payments.IHubtelPayoutVerificationService verification)
    {
        _channels = channels;
        _verification = verification;
    }

    /// <summary>
    /// GET /api/v1/school/{schoolId}/hubtel/banks?type=bank|mobilemoney.
    /// Returns the list of active channels for the requested type.
    /// </summary>
    [HttpGet("banks")]
    [HasPermission("payroll.manage")]
    public async Task<IActionResult> ListBanks(
        Guid schoolId,
        [FromQuery] string? type,
        CancellationToken cancellationToken)
    {
        var denial = CheckSchoolAccess(schoolId);
        if (denial != null) return denial;

        // Enum.TryParse fails on a null or missing type, so omitting the query string yields 400
        // instead of an unfiltered list. It also accepts a numeric string that parses into the
        // enum, and matching ignores case.
        if (!Enum.TryParse<HubtelBankChannelType>(type, ignoreCase: true, out var channelType))
            return BadRequest(new { errors = new[] { "type must be 'bank' or 'mobilemoney'." } });

        var channels = await _channels.GetActiveAsync(channelType, cancellationToken);
        return Ok(channels);
    }

    /// <summary>
    /// GET /api/v1/school/{schoolId}/hubtel/resolve/bank?bankCode=...&amp;accountNumber=....
    /// Validates the bank account and returns the resolved account details,
    /// or the failure reasons.
    /// </summary>
    [HttpGet("resolve/bank")]
    [HasPermission("payroll.manage")]
    public async Task<IActionResult> ResolveBankAccount(
        Guid schoolId,
        [FromQuery] string? bankCode,
        [FromQuery] string? accountNumber,
        CancellationToken cancellationToken)
    {
        var denial = CheckSchoolAccess(schoolId);
        if (denial != null) return denial;

        // The null-forgiving operators only silence the compiler: bankCode and accountNumber can
        // still arrive null when omitted, and the service receives them as they are.
        var result = await _verification.VerifyBankAccountAsync(
            schoolId, bankCode!, accountNumber!, cancellationToken);
        // Verification failures, including an account Hubtel cannot resolve, are reported as 400
        // with the reasons so the admin can correct details before payout.
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    /// <summary>
    /// GET /api/v1/school/{schoolId}/hubtel/resolve/momo?channel=...&amp;phoneNumber=....
    /// Validates a mobile-money account. Returns the failure reasons as a
    /// bad request when verification does not succeed.
    /// </summary>
    [HttpGet("resolve/momo")]
    [HasPermission("payroll.manage")]
    public async Task<IActionResult> ResolveMobileMoney(
        Guid schoolId,
        [FromQuery] string? channel,
        [FromQuery] string? phoneNumber,
        CancellationToken cancellationToken)
    {
        var denial = CheckSchoolAccess(schoolId);
        if (denial != null) return denial;

        // As with the bank route, a missing channel or phoneNumber is passed on as null and any
        // rejection comes from the service.
        var result = await _verification.VerifyMobileMoneyAsync(
            schoolId, channel!, phoneNumber!, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }
}
