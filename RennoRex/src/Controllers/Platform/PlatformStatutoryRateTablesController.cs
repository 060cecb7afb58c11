/*
 * Lists every statutory rate table and creates new ones by handing off to the rate table service.
 * Creation returns the service's data with 200 on success, or 400 with an Errors property on
 * failure; listing always returns 200.
 */
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Common;
using RalleTo.Application.Payroll;

namespace RennoRex.Controllers.Platform;

/// <summary>
/// Platform-admin management of the central statutory rate-table library. Only platform
/// admins with the <c>settings.manage</c> permission can read or add tables.
/// </summary>
[ApiController]
[Route("platform/statutory-rate-tables")]
[RennoRex.Authorization.HasPlatformPermission("settings.manage")]
public class PlatformStatutoryRateTablesController : ControllerBase
{
    private readonly IStatutoryRateTableService _rates;

    public PlatformStatutoryRateTablesController(IStatutoryRateTableService rates)
    {
        _rates = rates;
    }

    [HttpGet]
    public async Task<IActionResult> GetAll(CancellationToken cancellationToken)
    {
        var tables = await _rates.GetAllAsync(cancellationToken);
        return Ok(tables);
    }

    /// <summary>
    /// The request is bound from the body because ApiController infers that for complex types, and
    /// invalid models get a 400 before this method runs.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> Create(CreateStatutoryRateTableRequest request, CancellationToken cancellationToken)
    {
        var result = await _rates.CreateAsync(request, cancellationToken);
        return result.Succeeded
            ? Ok(result.Data)
            : BadRequest(new { result.Errors });
    }
}
