using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

/// <summary>
/// One payment session — for a sitting, an event registration, a booking or an invoice.
/// The amount, candidate and status live here.
/// </summary>
public class AssessPayment : BaseEntity
{
    /// <summary>
    /// Every payment belongs to one organisation.
    /// </summary>
    public Guid OrganizationId { get; set; }

    /// <summary>Set for a sitting fee; null for invoice and event payments.</summary>
    public Guid? SittingId { get; set; }
    public AssessSitting? Sitting { get; set; }

    /// <summary>Set for an event fee; null for sitting and invoice payments.</summary>
    public Guid? EventId { get; set; }

    /// <summary>The event registration an event fee pays for.</summary>
    public Guid? EventRegistrationId { get; set; }
    /// <summary>
    /// Navigation for EventRegistrationId.
    /// </summary>
    public AssessEventRegistration? EventRegistration { get; set; }

    /// <summary>
    /// Set when this payment belongs to a hosted booking. Null for sitting, event and invoice
    /// payments.
    /// </summary>
    public Guid? BookingId { get; set; }

    /// <summary>Set for an invoice payment; null for sitting and event payments.</summary>
    public Guid? InvoiceId { get; set; }
    /// <summary>
    /// The payment mode for this session.
    /// </summary>
    public AssessPaymentMode Mode { get; set; }

    /// <summary>The candidate this session is paid for, when there is one.</summary>
    public Guid? CandidateId { get; set; }

    /// <summary>The attempt this session is paid for, when there is one.</summary>
    public Guid? AttemptId { get; set; }

    /// <summary>Amount in minor currency units (pesewas).</summary>
    public long AmountMinor { get; set; }

    /// <summary>The gateway fee.</summary>
    public long FeeMinor { get; set; }

    /// <summary><see cref="AmountMinor"/> plus <see cref="FeeMinor"/>.</summary>
    public long TotalMinor { get; set; }

    /// <summary>Credit applied against this payment.</summary>
    public long CreditMinor { get; set; }

    /// <summary>
    /// When true the organisation, not the candidate, pays <see cref="FeeMinor"/>;
    /// the candidate is only charged <see cref="AmountMinor"/>.
    /// </summary>
    public bool OrganisationPaidFee { get; set; }

    /// <summary>
    /// Moves through the payment's lifecycle; PaidAt and RefundedAt record the matching moments.
    /// </summary>
    public AssessPaymentStatus Status { get; set; }

    /// <summary>e.g. "GHS", "USD".</summary>
    public string Currency { get; set; } = "GHS";

    /// <summary>Hubtel's checkout URL — where the candidate is redirected. Null until the
    /// checkout is created.</summary>
    public string? PaymentUrl { get; set; }

    /// <summary>The payer's details, as sent to Hubtel.</summary>
    public string Name { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string Phone { get; set; } = string.Empty;

    /// <summary>Maps to Hubtel's <c>clientReference</c>.</summary>
    public string Reference { get; set; } = string.Empty;

    /// <summary>Hash of the opaque receipt token carried in this payment's return/cancel/callback
    /// URLs; the plaintext is never stored.</summary>
    public string ReceiptTokenHash { get; set; } = string.Empty;

    /// <summary>
    /// Null until the payment succeeds.
    /// </summary>
    public DateTimeOffset? PaidAt { get; set; }

    /// <summary>
    /// A session not paid by this moment is not expected to be completed.
    /// </summary>
    public DateTimeOffset ExpiresAt { get; set; }

    /// <summary>
    /// Set when the payment is refunded.
    /// </summary>
    public DateTimeOffset? RefundedAt { get; set; }

    /// <summary>Whoever actioned the refund.</summary>
    public string? RefundedByName { get; set; }

    /// <summary>When a refunded payment's money was returned.</summary>
    public DateTimeOffset? RefundReturnedAt { get; set; }

    /// <summary>The reference the returned money came back under.</summary>
    public string? RefundReturnReference { get; set; }

    /// <summary>True when the amount actually processed didn't match <see cref="TotalMinor"/>,
    /// flagged on the row so finance can see it at a glance.</summary>
    public bool AmountMismatch { get; set; }

    /// <summary>True when this payment settled after its booking had already closed.</summary>
    public bool PaidAfterClosing { get; set; }
}
