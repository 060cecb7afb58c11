/*
 * Redirects a visitor to the payment page of an invoice looked up by id in the database. A stored
 * PaymentUrl is used when present. Otherwise, for Paystack invoices only, a link is built from the
 * configured invoice link base and the invoice's request code. Any case that yields no URL returns
 * 404.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using RalleTo.Application.Common;
using EvvoRix.Payments;

namespace RennoRex.Controllers.Public;

/// <summary>
/// Public endpoint for parents to view and pay invoices without an account.
/// </summary>
[ApiController]
[Route("invoices")]
[AllowAnonymous]
public class InvoicesController : ControllerBase
{
    private readonly IApplicationDbContext _db;
    private readonly IOptions<PaystackSettings> _paystackOpts;

    public InvoicesController(IApplicationDbContext db, IOptions<PaystackSettings> paystackOpts)
    {
        _db = db;
        _paystackOpts = paystackOpts;
    }

    [HttpGet("{id:guid}/pay")]
    public async Task<IActionResult> RedirectToPayment(
        [FromRoute] Guid id,
        CancellationToken cancellationToken)
    {
        var invoice = await _db.Invoices.FindAsync([id], cancellationToken);
        if (invoice is null)
        {
            return NotFound();
        }

        var paymentUrl = invoice.PaymentUrl;
        // The provider name is compared case-insensitively, and a non-blank stored URL skips link
        // building entirely.
        if (string.IsNullOrWhiteSpace(paymentUrl)
            && string.Equals(invoice.Provider, "Paystack", StringComparison.OrdinalIgnoreCase))
        {
            var paystack = _paystackOpts.Value;
            // BaseUrl must be set and the invoice must have a request code before the link base is
            // consulted.
            if (!string.IsNullOrWhiteSpace(paystack?.BaseUrl)
                && !string.IsNullOrWhiteSpace(invoice.RequestCode))
            {
                var linkBase = paystack.InvoicePaymentLinkUrl;
                if (!string.IsNullOrWhiteSpace(linkBase))
                {
                    // Trailing slashes are trimmed so exactly one separates base and code; for
                    // example, base "x/" plus code "c" gives "x/c".
                    paymentUrl = linkBase.TrimEnd('/') + "/" + invoice.RequestCode;
                }
            }
        }

        if (string.IsNullOrWhiteSpace(paymentUrl))
        {
            return NotFound();
        }

        return Redirect(paymentUrl);
    }
}
