/*
 * Forwards the optional status filter, the free-text q and the paging values to the invoice
 * service's platform-wide listing, and returns its result with 200.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Assess;

namespace RennoRex.Controllers.Platform;

/// <summary>
/// Platform-wide invoice browser. Paged + filtered per call — never loads the full invoice set.
/// </summary>
[ApiController]
[Route("platform/assess/invoices")]
[HasPlatformPermission("settings.manage")]
public class PlatformAssessInvoicesController : ControllerBase
{
    private readonly IAssessInvoiceService _invoices;

    public PlatformAssessInvoicesController(IAssessInvoiceService invoices)
    {
        _invoices = invoices;
    }

    [HttpGet]
    public async Task<IActionResult> List(
        [FromQuery] string? status,
        [FromQuery] string? q,
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 25,
        CancellationToken cancellationToken = default)
    {
        // When the caller omits paging, the defaults give page 1 with 25 items. Values are passed
        // through without adjustment here.
        var result = await _invoices.PlatformListAsync(status, q, page, pageSize, cancellationToken);
        return Ok(result);
    }
}
