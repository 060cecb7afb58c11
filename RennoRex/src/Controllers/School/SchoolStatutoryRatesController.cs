/*
 * Reads, overrides and clears a school's payroll statutory rates. The class-level RequireFeature
 * applies the Payroll feature to every action, and each action adds its own view or manage
 * permission. After the school access guard passes, each action delegates to
 * ISchoolStatutoryRatesService.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Common;
using RalleTo.Application.Payroll;
using RalleTo.Domain.Enums;

namespace RennoRex.Controllers.School;

/// <summary>
/// Attributes on the class apply to all three actions, so no action needs its own feature
/// attribute.
/// </summary>
[Route("school/{schoolId:guid}/payroll/statutory-rates")]
[RequireFeature(SchoolFeature.Payroll)]
public class SchoolStatutoryRatesController : SchoolScopedControllerBase
{
    private readonly ISchoolStatutoryRatesService _rates;

    public SchoolStatutoryRatesController(ISchoolStatutoryRatesService rates)
    {
        _rates = rates;
    }

    [HttpGet]
    [HasPermission("payroll.view")]
    public async Task<IActionResult> GetEffective(
        Guid schoolId, CancellationToken cancellationToken)
    {
        var guard = CheckSchoolAccess(schoolId);
        if (guard is not null) return guard;

        // The service returns the effective rates directly, with no success flag, so this GET
        // always answers 200 once the guard passes.
        var dto = await _rates.GetEffectiveAsync(schoolId, cancellationToken);
        return Ok(dto);
    }

    [HttpPut]
    [HasPermission("payroll.manage")]
    public async Task<IActionResult> Upsert(
        Guid schoolId,
        UpsertSchoolStatutoryRatesRequest request,
        CancellationToken cancellationToken)
    {
        var guard = CheckSchoolAccess(schoolId);
        if (guard is not null) return guard;

        var result = await _rates.UpsertAsync(schoolId, request, cancellationToken);
        // The full error list is returned, unlike the single message from the setup endpoints.
        if (!result.Succeeded) return BadRequest(new { errors = result.Errors });
        return Ok(result.Data);
    }

    /// <summary>
    /// Clear the school's override and return the effective rates.
    /// </summary>
    [HttpDelete]
    [HasPermission("payroll.manage")]
    public async Task<IActionResult> ResetToDefault(
        Guid schoolId, CancellationToken cancellationToken)
    {
        var guard = CheckSchoolAccess(schoolId);
        if (guard is not null) return guard;

        // Reset answers with the rates now in force rather than an empty 204.
        var dto = await _rates.ResetToDefaultAsync(schoolId, cancellationToken);
        return Ok(dto);
    }
}
