/*
 * Serves an invoice to a client with no login, keyed only by the link token, for reading,
 * downloading, quoting and paying. Reads go straight to the invoice service by token. Quote and
 * pay first turn the token into an invoice id with ResolveToken and hand that id to the payment
 * service. When the token does not resolve, they answer 404 before any payment call. Other
 * failures keep the status code their outcome carries, with an errors array.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RennoRex.RateLimiting;
using RalleTo.Application.Assess;

namespace RennoRex.Controllers.Assess;

/// <summary>An invoice at `/i/{token}`. The token in the link is the whole
/// credential; staff work from the authenticated controller.</summary>
[ApiController]
[AllowAnonymous]
[Route("assess/invoice/public")]
public class AssessInvoicesPublicController : ControllerBase
{
    private readonly IAssessInvoiceService _invoices;
    private readonly IAssessPaymentService _payments;

    public AssessInvoicesPublicController(
        IAssessInvoiceService invoices,
        IAssessPaymentService payments)
    {
        _invoices = invoices;
        _payments = payments;
    }

    /// <summary>The invoice for the client to read.</summary>
    [HttpGet("{token}")]
    [AssessBookingReadRateLimit]
    public async Task<IActionResult> Get(string token, CancellationToken cancellationToken)
        => Respond(await _invoices.ByTokenAsync(token, cancellationToken));

    /// <summary>The invoice as a PDF.</summary>
    [HttpGet("{token}/pdf")]
    [AssessBookingReadRateLimit]
    public async Task<IActionResult> Pdf(string token, CancellationToken cancellationToken)
    {
        var result = await _invoices.PdfByTokenAsync(token, cancellationToken);
        // This passes through whatever status the outcome names, whereas the authenticated PDF
        // download answers 404 on any failure.
        if (!result.Ok)
            return StatusCode(result.Status, new { errors = result.Errors });

        return File(result.Data!.Bytes, "application/pdf", result.Data.FileName);
    }

    /// <summary>Discovery only — shows what paying will cost before anyone
    /// presses Pay.</summary>
    [HttpGet("{token}/quote")]
    [AssessBookingReadRateLimit]
    public async Task<IActionResult> Quote(
        string token, [FromQuery] long? amountMinor, CancellationToken cancellationToken)
    {
        // A null id means the link maps to no invoice, so the payment service is never called.
        var invoiceId = _invoices.ResolveToken(token);
        if (invoiceId is null)
            return NotFound(new { errors = new[] { "This invoice link is not valid." } });

        // A missing amountMinor stays null here, so the payment service decides what quoting with
        // no amount means.
        var outcome = await _payments.QuoteInvoiceAsync(invoiceId.Value, amountMinor, cancellationToken);
        return Respond(outcome);
    }

    /// <summary>Pay the balance, or part of it.</summary>
    [HttpPost("{token}/pay")]
    [AssessPaymentStartRateLimit]
    public async Task<IActionResult> Pay(
        string token, PayInvoiceRequest request, CancellationToken cancellationToken)
    {
        var invoiceId = _invoices.ResolveToken(token);
        if (invoiceId is null)
            return NotFound(new { errors = new[] { "This invoice link is not valid." } });

        // Because of request?.AmountMinor, a missing body and a body with no amount both reach
        // StartInvoiceAsync as null, the same as an omitted amount on the quote.
        var outcome = await _payments.StartInvoiceAsync(invoiceId.Value, request?.AmountMinor, cancellationToken);
        return Respond(outcome);
    }

    /// <summary>
    /// Success returns only Data with 200, and failure returns the outcome's own status with an
    /// errors array.
    /// </summary>
    private IActionResult Respond<T>(SitOutcome<T> outcome)
        => outcome.Ok ? Ok(outcome.Data) : StatusCode(outcome.Status, new { errors = outcome.Errors });
}
