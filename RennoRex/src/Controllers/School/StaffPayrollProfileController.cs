/*
 * Reads and creates-or-replaces the payroll profile of one staff member, addressed by both school
 * and staff ids in the route. The Payroll feature gate applies to both actions, and both require
 * payroll.manage, reading included. Each action checks school access before calling the profile
 * service.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Payroll;
using RalleTo.Domain.Enums;

namespace RennoRex.Controllers.School;

[Route("school/{schoolId:guid}/payroll/staff/{staffId:guid}/profile")]
[RequireFeature(SchoolFeature.Payroll)]
public class StaffPayrollProfileController : SchoolScopedControllerBase
{
    private readonly IStaffPayrollProfileService _profiles;

    public StaffPayrollProfileController(IStaffPayrollProfileService profiles)
    {
        _profiles = profiles;
    }

    [HttpGet]
    [HasPermission("payroll.manage")]
    public async Task<IActionResult> GetByStaffId(Guid schoolId, Guid staffId, CancellationToken cancellationToken)
    {
        var accessResult = CheckSchoolAccess(schoolId);
        if (accessResult != null) return accessResult;

        var profile = await _profiles.GetByStaffIdAsync(schoolId, staffId, cancellationToken);
        // The service's return value is sent with 200 without a Succeeded check, unlike Upsert.
        return Ok(profile);
    }

    [HttpPut]
    [HasPermission("payroll.manage")]
    public async Task<IActionResult> Upsert(Guid schoolId, Guid staffId, UpsertStaffPayrollProfileRequest request, CancellationToken cancellationToken)
    {
        var accessResult = CheckSchoolAccess(schoolId);
        if (accessResult != null) return accessResult;

        // A single PUT covers both create and update. CurrentActor accompanies the request, and a
        // failed result becomes 400.
        var result = await _profiles.UpsertAsync(schoolId, staffId, request, CurrentActor, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }
}
