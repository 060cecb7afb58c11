/*
 * Lets a school manager view SMS top-up pricing, start a top-up purchase and read SMS usage. The
 * top-up service handles pricing and purchase, and the SMS log service handles the usage breakdown
 * and history. All actions sit under school/{schoolId}/sms-topup, require school.manage, and
 * return early with whatever CheckSchoolAccess yields when it is non-null.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Notifications;
using RalleTo.Application.SmsTopup;

namespace RennoRex.Controllers.School;

/// <summary>
/// Body of a purchase call; Multiplier is handed to InitiatePurchaseAsync as sent, and a body that
/// omits it binds to 0.
/// </summary>
public record PurchaseSmsTopupRequest
{
    public int Multiplier { get; init; }
}

[Route("school/{schoolId:guid}/sms-topup")]
public class SmsTopupController : SchoolScopedControllerBase
{
    private readonly ISmsTopupService _smsTopup;
    private readonly ISmsLogService _smsLog;

    public SmsTopupController(ISmsTopupService smsTopup, ISmsLogService smsLog)
    {
        _smsTopup = smsTopup;
        _smsLog = smsLog;
    }

    [HttpGet("pricing")]
    [HasPermission("school.manage")]
    public async Task<IActionResult> GetPricing(Guid schoolId, CancellationToken cancellationToken)
    {
        var accessResult = CheckSchoolAccess(schoolId);
        if (accessResult != null) return accessResult;

        // The pricing call takes no school id; here the route's school id is used only by the
        // access check.
        var pricing = await _smsTopup.GetPricingAsync(cancellationToken);
        return Ok(pricing);
    }

    [HttpPost("purchase")]
    [HasPermission("school.manage")]
    public async Task<IActionResult> Purchase(Guid schoolId, [FromBody] PurchaseSmsTopupRequest request, CancellationToken cancellationToken)
    {
        var accessResult = CheckSchoolAccess(schoolId);
        if (accessResult != null) return accessResult;

        var result = await _smsTopup.InitiatePurchaseAsync(schoolId, request.Multiplier, cancellationToken);
        if (!result.Succeeded)
        {
            // Only the first error is sent back; if Errors is empty, FirstOrDefault yields null
            // and the body becomes { error: null }.
            return BadRequest(new { error = result.Errors.FirstOrDefault() });
        }
        return Ok(result.Data);
    }

    [HttpGet("usage-breakdown")]
    [HasPermission("school.manage")]
    public async Task<IActionResult> GetUsageBreakdown(Guid schoolId, CancellationToken cancellationToken)
    {
        var accessResult = CheckSchoolAccess(schoolId);
        if (accessResult != null) return accessResult;

        var result = await _smsLog.GetUsageBreakdownAsync(schoolId, cancellationToken);
        return Ok(result);
    }

    [HttpGet("usage-history")]
    [HasPermission("school.manage")]
    public async Task<IActionResult> GetUsageHistory(
        Guid schoolId,
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 25,
        [FromQuery] bool? billed = null,
        CancellationToken cancellationToken = default)
    {
        var accessResult = CheckSchoolAccess(schoolId);
        if (accessResult != null) return accessResult;

        // Paging defaults to page 1 with 25 rows when the query omits them; billed stays null
        // unless given and is copied into IsBilledToSchool unchanged.
        var result = await _smsLog.GetHistoryAsync(
            schoolId,
            new SmsLogQuery { Page = page, PageSize = pageSize, IsBilledToSchool = billed },
            cancellationToken);
        return Ok(result);
    }
}
