using RalleTo.Application;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Security.Cryptography;
using System.Text.Json;

namespace RalleTo.Application.Assess;

/// <summary>Public routed access-code payment. Paystack reaches students only
/// through this service; success charges verification and paid submission.</summary>
public interface IAssessPaymentService
{
    /// <summary>
    /// Starts a gateway payment that unlocks a sitting behind its access code, found by its route
    /// reference rather than an attempt.
    /// </summary>
    Task<SitOutcome<AssessPayStartedDto>> StartUnlockAsync(SitRef sitting, AssessPayRequest request,
        CancellationToken cancellationToken = default);
    /// <summary>
    /// Starts the payment for a paid submission, keyed on the attempt token the student already
    /// holds.
    /// </summary>
    Task<SitOutcome<AssessPayStartedDto>> StartSubmitAsync(string attemptToken,
        AssessPayRequest request, CancellationToken cancellationToken = default);
    Task<SitOutcome<AssessPayStartedDto>> StartEventTicketAsync(Guid registrationId,
        CancellationToken cancellationToken = default);
    /// <summary>
    /// Overload without an amount; the other overload takes an optional amount in minor units.
    /// </summary>
    Task<SitOutcome<AssessPayStartedDto>> StartInvoiceAsync(Guid invoiceId,
        CancellationToken cancellationToken = default);
    /// <summary>
    /// amountMinor is in minor units; null leaves the payable amount for the service to choose.
    /// </summary>
    Task<SitOutcome<AssessPayStartedDto>> StartInvoiceAsync(Guid invoiceId, long? amountMinor,
        CancellationToken cancellationToken = default);
    /// <summary>
    /// Prices the same invoice payment as StartInvoiceAsync with the same arguments, so the amount
    /// can be shown before the gateway is reached.
    /// </summary>
    Task<SitOutcome<InvoiceQuoteDto>> QuoteInvoiceAsync(Guid invoiceId, long? amountMinor,
        CancellationToken cancellationToken = default);
    Task<SitOutcome<AssessPayStartedDto>> StartBookingAsync(Guid bookingId,
        CancellationToken cancellationToken = default);

    /// <summary>Refunds the succeeded Paystack payment(s) linked to a booking's
    /// fees (service + customs) back through the gateway, in the amount made.
    /// Called when a booking is REFUSED. Returns the count refunded.</summary>
    Task<int> RefundBookingPaymentsAsync(Guid organizationId, Guid bookingId, string by,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Looks up a receipt by the token handed out with it.
    /// </summary>
    Task<SitOutcome<AssessReceiptDto>> ReceiptAsync(string receiptToken,
        CancellationToken cancellationToken = default);
    /// <summary>
    /// Finds a receipt from the details the payer supplies when the receipt token is not at hand.
    /// </summary>
    Task<SitOutcome<AssessReceiptDto>> FindReceiptAsync(AssessFindReceiptRequest request,
        CancellationToken cancellationToken = default);
    /// <summary>
    /// Settles a payment by its gateway reference with the amount actually paid, in minor units.
    /// The currency is optional and comes after the cancellation token, so callers must name it.
    /// </summary>
    Task<Result> ConfirmAsync(string reference, long paidAmountMinor,
        CancellationToken cancellationToken = default, string? paidCurrency = null);

    /// <summary>All Paystack payments for one sitting (paid, failed, refunded),
    /// for funds reconciliation and refunds.</summary>
    Task<Result<AssessSittingPaymentsDto>> SittingPaymentsAsync(
        Guid organizationId, Guid sittingId, CancellationToken cancellationToken = default);

    /// <summary>School payment wallet and transfer history.</summary>
    Task<AssessWalletDto> WalletAsync(Guid organizationId, CancellationToken cancellationToken = default);

    /// <summary>Momo networks / banks from Paystack (cached), filtered by charge
    /// type: "mobile_money" or "ghipps" (banks).</summary>
    Task<IReadOnlyList<AssessBankDto>> BanksAsync(string kind, CancellationToken cancellationToken = default);

    /// <summary>Save the payout account (resolves the account name first so the
    /// school confirms it before withdrawing).</summary>
    Task<Result<AssessPayoutAccountDto>> SavePayoutAccountAsync(
        Guid organizationId, SaveAssessPayoutAccountRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>Request a withdrawal of the available balance to the payout
    /// account. Paystack pays into the renvovex Paystack account and we then
    /// transfer onward to the school's account.</summary>
    Task<Result<AssessWithdrawalDto>> RequestWithdrawalAsync(
        Guid organizationId, Guid userId, string userName, decimal amount,
        CancellationToken cancellationToken = default);

    /// <summary>Super-admin: refund a paid transaction back through the gateway.</summary>
    Task<Result<AssessPaymentRowDto>> RefundAsync(
        Guid organizationId, Guid paymentId, string by,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Records that the organization accepted the payment terms, along with who accepted them.
    /// </summary>
    Task<Result> AcceptTermsAsync(Guid organizationId, string by,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Sends one withdrawal to the gateway on a reviewer's behalf.
    /// </summary>
    Task<Result<AssessWithdrawalDto>> SendWithdrawalAsync(Guid id, string reviewer,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Applies a transfer's final outcome, found by its reference; failureReason is optional.
    /// </summary>
    Task FinalizeTransferAsync(string reference, bool success, string? failureReason,
        CancellationToken cancellationToken = default);

    /// <summary>Re-check the transfers still sitting in "processing" and
    /// finalize any that have settled.</summary>
    Task<int> CheckTransfersAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// The payments awaiting a check; AcceptHeldPaymentAsync clears one of them.
    /// </summary>
    Task<IReadOnlyList<AssessPaymentCheckDto>> PaymentChecksAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Lets a reviewer release a held payment.
    /// </summary>
    Task<Result> AcceptHeldPaymentAsync(Guid paymentId, string reviewer,
        CancellationToken cancellationToken = default);

    /// <summary>The refunds workbench.</summary>
    Task<IReadOnlyList<AssessRefundDto>> RefundsAsync(string? status,
        CancellationToken cancellationToken = default);

    /// <summary>Mark a refund as returned to the participant, optionally with a
    /// manual reference (e.g. a Paystack refund id).</summary>
    Task<Result<AssessRefundDto>> MarkRefundReturnedAsync(Guid paymentId,
        string? reference, string reviewer, CancellationToken cancellationToken = default);

    /// <summary>All withdrawals (the approval workbench).</summary>
    Task<IReadOnlyList<AssessWithdrawalDto>> WithdrawalsAsync(string? status,
        CancellationToken cancellationToken = default);

    /// <summary>Approve or decline a pending withdrawal.</summary>
    Task<Result<AssessWithdrawalDto>> ReviewWithdrawalAsync(
        Guid id, string action, string? note, string reviewer,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Background sweep that returns a count; the pending items it looks at are not defined here.
    /// </summary>
    Task<int> CheckPendingAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Background sweep with no return value.
    /// </summary>
    Task ExpireAsync(CancellationToken cancellationToken = default);
}
