/*
 * Turns the payout interface's three calls into requests on an injected Paystack client and maps
 * each response back onto the interface's result records. Recipient creation and transfer
 * verification each make one client call. Bulk initiation sends all lines in one request, then
 * matches each returned item to its input line by reference. Every outcome, thrown exceptions
 * included, becomes a result value: the raw detail is logged, while callers see only fixed
 * messages. The class holds no state beyond the client and logger, and the recipient code returned
 * by creation is what bulk lines later carry.
 */
using Microsoft.Extensions.Logging;
using Calsario.Paystack;
using Calsario.Paystack.Models;
using Calsario.Paystack.Transfers.Models;

namespace EvvoRix.Payments;

/// <summary>
/// Backs <see cref="IPaystackTransferService"/> with the shared
/// <see cref="IPaystackClient"/>. Never throws into the service boundary — a
/// failed call returns a failed result instead.
/// </summary>
public sealed class PaystackTransferService : IPaystackTransferService
{
    /// <summary>
    /// Every recipient and bulk transfer request is sent in this currency, and line amounts pass
    /// through unchanged as minor units, e.g. AmountMinor 1050 goes out as Amount 1050.
    /// </summary>
    private const string Currency = "GHS";

    // Paystack's transfer "source" value for drawing on the Paystack balance.
    private const string BalanceSource = "balance";

    // Messages are generic — raw Paystack responses only go to the log, never back
    // to the caller.
    private const string RecipientFailedReason = "Couldn't set up this recipient with Paystack. Please try again shortly.";
    private const string TransferFailedReason = "This transfer couldn't be accepted. Please try again shortly.";

    private readonly IPaystackClient _paystack;
    private readonly ILogger<PaystackTransferService> _logger;

    public PaystackTransferService(IPaystackClient paystack, ILogger<PaystackTransferService> logger)
    {
        _paystack = paystack;
        _logger = logger;
    }

    public async Task<PaystackRecipientResult> CreateRecipientAsync(PaystackRecipientRequest request, CancellationToken cancellationToken = default)
    {
        try
        {
            var response = await _paystack.TransferRecipients.CreateAsync(new CreateTransferRecipientRequest
            {
                Type = request.Type,
                Name = request.Name,
                AccountNumber = request.AccountNumber,
                BankCode = request.BankOrMomoCode,
                Currency = Currency
            }, cancellationToken);

            // A missing Data object and a missing code both land here, so a successful result
            // always carries a non-null RecipientCode even though the call itself did not throw.
            if (response.Data?.RecipientCode is null)
            {
                _logger.LogError("Paystack CreateTransferRecipient returned no recipient code: {Message}", response.Message);
                return new PaystackRecipientResult(false, null, RecipientFailedReason);
            }

            return new PaystackRecipientResult(true, response.Data.RecipientCode, null);
        }
        catch (PaystackException pex)
        {
            _logger.LogError(pex, "Paystack rejected CreateTransferRecipient: {Message}", pex.Message);
            return new PaystackRecipientResult(false, null, RecipientFailedReason);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "PaystackTransferService.CreateRecipientAsync threw");
            return new PaystackRecipientResult(false, null, RecipientFailedReason);
        }
    }

    public async Task<IReadOnlyList<PaystackBulkTransferLineResult>> InitiateBulkTransferAsync(IReadOnlyList<PaystackBulkTransferLine> lines, CancellationToken cancellationToken = default)
    {
        // An empty batch returns an empty list without calling Paystack, which keeps the
        // one-result-per-input-line rule.
        if (lines.Count == 0)
        {
            return Array.Empty<PaystackBulkTransferLineResult>();
        }

        try
        {
            var response = await _paystack.Transfers.BulkInitiateAsync(new BulkTransferRequest
            {
                Currency = Currency,
                Source = BalanceSource,
                // Paystack returns an aggregated result; it is projected back onto the
                // input lines by Reference rather than by order.
                Transfers = lines.Select(l => new BulkTransferItem
                {
                    Amount = l.AmountMinor,
                    Recipient = l.RecipientCode,
                    Reference = l.Reference,
                    Reason = l.Reason
                }).ToList()
            }, cancellationToken);

            // A result with a null reference is stored under the empty string. If two results
            // share a key, ToDictionary throws, and the general catch below then reports every
            // line as failed.
            var byReference = (response.Data ?? Array.Empty<BulkTransferResult>())
                .ToDictionary(d => d.Reference ?? string.Empty, d => d);

            return lines.Select(l =>
            {
                // A line is accepted only if a result with its exact reference came back carrying
                // a transfer code. For example, with lines A and B and a response holding only A
                // with a code, A is accepted and B fails.
                var result = byReference.TryGetValue(l.Reference, out var d) ? d : null;
                if (result is null || result.TransferCode is null)
                {
                    // Only the response-wide message is logged, so it reads the same for every
                    // rejected line in the batch.
                    _logger.LogError("Paystack bulk transfer line {Reference} was not accepted: {Message}", l.Reference, response.Message);
                    return new PaystackBulkTransferLineResult(l.Reference, false, null, TransferFailedReason);
                }

                return new PaystackBulkTransferLineResult(l.Reference, true, result.TransferCode, null);
            }).ToList();
        }
        catch (PaystackException pex)
        {
            _logger.LogError(pex, "Paystack rejected BulkInitiateTransfer: {Message}", pex.Message);
            // When the whole call is rejected, every line still gets its own failed result under
            // its reference, so callers can mark each row without a special case.
            return lines.Select(l => new PaystackBulkTransferLineResult(l.Reference, false, null, TransferFailedReason)).ToList();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "PaystackTransferService.InitiateBulkTransferAsync threw");
            return lines.Select(l => new PaystackBulkTransferLineResult(l.Reference, false, null, TransferFailedReason)).ToList();
        }
    }

    public async Task<PaystackTransferStatusResult> VerifyTransferAsync(string reference, CancellationToken cancellationToken = default)
    {
        try
        {
            var response = await _paystack.Transfers.VerifyAsync(reference, cancellationToken);
            // The status is trimmed and lower-cased before matching, so " Success " reads as
            // "success". A missing Data or Status gives null, which falls to the unresolved arm.
            var status = response.Data?.Status?.Trim().ToLowerInvariant();

            return status switch
            {
                "success" => new PaystackTransferStatusResult(true, true, null),
                "failed" => new PaystackTransferStatusResult(true, false, "This transfer failed."),
                "reversed" => new PaystackTransferStatusResult(true, false, "This transfer was reversed."),
                // Any other status is still in progress — Resolved: false, the caller
                // checks again later.
                _ => new PaystackTransferStatusResult(false, false, null)
            };
        }
        catch (PaystackException pex)
        {
            _logger.LogError(pex, "Paystack rejected VerifyTransfer for {Reference}: {Message}", reference, pex.Message);
            // Errors return the same unresolved result as a still-processing transfer, so a caller
            // polling by reference retries instead of marking the transfer failed.
            return new PaystackTransferStatusResult(false, false, null);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "PaystackTransferService.VerifyTransferAsync threw for {Reference}", reference);
            return new PaystackTransferStatusResult(false, false, null);
        }
    }
}
