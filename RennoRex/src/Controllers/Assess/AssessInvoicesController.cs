using RennoRex.Authorization;
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Assess;
using RalleTo.Application.Common;

namespace RennoRex.Controllers.Assess;

/// <summary>The organisation's own invoices — billing for the work the
/// organisation does with Assess, not billing inside Assess.
///
/// Payment is collected online by `AssessInvoicesPublicController`.</summary>
[Route("assess/invoices")]
[HasPermission("assess.view")]
public class AssessInvoicesController : AssessScopedControllerBase
{
    private readonly IAssessInvoiceService _invoices;

    public AssessInvoicesController(IAssessInvoiceService invoices)
    {
        _invoices = invoices;
    }

    /// <summary>Whose name goes down as issuer/recorder when a claim isn't carried.</summary>
    private string CurrentUserName =>
        User.FindFirstValue(ClaimTypes.Name)
        ?? "Staff";

    /// <summary>Every invoice this organisation has issued. `assess.view` is
    /// enough to look; issuing sits behind `assess.author`.</summary>
    [HttpGet]
    public async Task<IActionResult> List(
        [FromQuery] string? status, [FromQuery] string? q, [FromQuery] int take = 100,
        CancellationToken cancellationToken = default)
    {
        // take defaults to 100 when the query omits it. Any limit or clamping of take is left to
        // the service.
        var list = await _invoices.ListAsync(CurrentOrganizationId, status, q, take, cancellationToken);
        // An empty list is still 200, with no not-found case here.
        return Ok(list);
    }

    /// <summary>One invoice.</summary>
    [HttpGet("{id:guid}")]
    public async Task<IActionResult> Get(Guid id, CancellationToken cancellationToken)
        => Respond(await _invoices.GetAsync(CurrentOrganizationId, id, cancellationToken));

    /// <summary>The organisation's own tax rates. Readable by anyone who can
    /// see invoices; changing the list takes `assess.manage`.</summary>
    [HttpGet("tax-rates")]
    public async Task<IActionResult> TaxRates(CancellationToken cancellationToken)
        => Ok(await _invoices.TaxRatesAsync(CurrentOrganizationId, cancellationToken));

    /// <summary>Add a tax rate.</summary>
    [HttpPost("tax-rates")]
    [HasPermission("assess.manage")]
    public async Task<IActionResult> CreateTaxRate(
        SaveTaxRateRequest request, CancellationToken cancellationToken)
        => Respond(await _invoices.SaveTaxRateAsync(CurrentOrganizationId, null, request, cancellationToken));

    /// <summary>Edit a tax rate.</summary>
    [HttpPut("tax-rates/{id:guid}")]
    [HasPermission("assess.manage")]
    public async Task<IActionResult> UpdateTaxRate(
        Guid id, SaveTaxRateRequest request, CancellationToken cancellationToken)
        => Respond(await _invoices.SaveTaxRateAsync(CurrentOrganizationId, id, request, cancellationToken));

    /// <summary>Retire a tax rate.</summary>
    [HttpDelete("tax-rates/{id:guid}")]
    [HasPermission("assess.manage")]
    public async Task<IActionResult> DeleteTaxRate(Guid id, CancellationToken cancellationToken)
    {
        // A tax rate that can't be retired is reported as 400, not 404.
        var result = await _invoices.DeleteTaxRateAsync(CurrentOrganizationId, id, cancellationToken);
        return result.Succeeded ? NoContent() : BadRequest(new { errors = result.Errors });
    }

    /// <summary>Download an invoice PDF.</summary>
    [HttpGet("{id:guid}/pdf")]
    public async Task<IActionResult> Pdf(Guid id, CancellationToken cancellationToken)
    {
        // Any failure, including a refusal or a bad id, is answered with 404 here.
        var result = await _invoices.PdfAsync(CurrentOrganizationId, id, cancellationToken);
        // The PDF bytes and file name come from the service. Only the content type is fixed here.
        return result.Succeeded
            ? File(result.Data!.Bytes, "application/pdf", result.Data.FileName)
            : NotFound(new { errors = result.Errors });
    }

    /// <summary>Raise an invoice.</summary>
    [HttpPost]
    [HasPermission("assess.author")]
    public async Task<IActionResult> Create(SaveInvoiceRequest request, CancellationToken cancellationToken)
        => Respond(await _invoices.CreateAsync(CurrentOrganizationId, request, CurrentUserName, CurrentUserId, cancellationToken));

    /// <summary>Edit an invoice.</summary>
    [HttpPut("{id:guid}")]
    [HasPermission("assess.author")]
    public async Task<IActionResult> Update(Guid id, SaveInvoiceRequest request, CancellationToken cancellationToken)
        => Respond(await _invoices.UpdateAsync(CurrentOrganizationId, id, request, cancellationToken));

    /// <summary>Delete an invoice.</summary>
    [HttpDelete("{id:guid}")]
    [HasPermission("assess.author")]
    public async Task<IActionResult> Delete(Guid id, CancellationToken cancellationToken)
    {
        // A delete the service refuses is returned as 400 with its reasons. Success returns 204
        // with no body.
        var result = await _invoices.DeleteAsync(CurrentOrganizationId, id, cancellationToken);
        return result.Succeeded ? NoContent() : BadRequest(new { errors = result.Errors });
    }

    /// <summary>Send an invoice out to the client.</summary>
    [HttpPost("{id:guid}/send")]
    [HasPermission("assess.author")]
    public async Task<IActionResult> Send(Guid id, CancellationToken cancellationToken)
        => Respond(await _invoices.SendAsync(CurrentOrganizationId, id, CurrentUserName, CurrentUserId, cancellationToken));

    /// <summary>Void an invoice with a reason.</summary>
    [HttpPost("{id:guid}/void")]
    [HasPermission("assess.author")]
    public async Task<IActionResult> Void(Guid id, VoidInvoiceRequest request, CancellationToken cancellationToken)
        => Respond(await _invoices.VoidAsync(CurrentOrganizationId, id, request.Reason, CurrentUserName, CurrentUserId, cancellationToken));

    /// <summary>Record a payment by hand — a cheque, cash, a bank transfer.</summary>
    [HttpPost("{id:guid}/payments")]
    [HasPermission("assess.author")]
    public async Task<IActionResult> RecordPayment(
        Guid id, RecordInvoicePaymentRequest request, CancellationToken cancellationToken)
        => Respond(await _invoices.RecordPaymentAsync(CurrentOrganizationId, id, request, CurrentUserName, CurrentUserId, cancellationToken));

    /// <summary>Take a mis-keyed payment back off an invoice. Manage-level,
    /// because un-recording reverses a settlement.</summary>
    [HttpDelete("{id:guid}/payments/{paymentId:guid}")]
    [HasPermission("assess.manage")]
    public async Task<IActionResult> RemovePayment(
        Guid id, Guid paymentId, CancellationToken cancellationToken)
        => Respond(await _invoices.RemovePaymentAsync(CurrentOrganizationId, id, paymentId, CurrentUserName, CurrentUserId, cancellationToken));

    /// <summary>
    /// Every Result failure from these endpoints maps to 400, whatever the cause. This differs from
    /// the public controllers, which pass through a status code.
    /// </summary>
    private IActionResult Respond<T>(Result<T> result)
        => result.Succeeded
            ? Ok(result.Data)
            : BadRequest(new { errors = result.Errors });
}
