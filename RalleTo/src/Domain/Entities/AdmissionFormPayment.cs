using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

/// <summary>
/// Fee paid to unlock the admission form, recorded before any application exists.
/// </summary>
public class AdmissionFormPayment : BaseEntity
{
    public Guid SchoolId { get; set; }

    /// <summary>Our reference, generated server-side.</summary>
    public required string ReferenceNo { get; set; }

    /// <summary>Payment-link payload. Never the full card PAN.</summary>
    public required string PayerEmail { get; set; }
    public required string PayerPhone { get; set; }

    /// <summary>
    /// Whole minor currency units, so no rounding happens on the stored amount.
    /// </summary>
    public long AmountPaid { get; set; }
    public AdmissionPaymentStatus Status { get; set; }
    public PaymentProvider Provider { get; set; }
    /// <summary>
    /// Null until the provider confirms the payment.
    /// </summary>
    public DateTimeOffset? PaidAt { get; set; }

    /// <summary>Set when an application presents this receipt and the form opens.</summary>
    public DateTimeOffset? ConsumedAt { get; set; }

    /// <summary>Back-reference for the “paid but never submitted” reminder. Nullable end-to-end.</summary>
    public AdmissionApplication? Application { get; set; }
}
