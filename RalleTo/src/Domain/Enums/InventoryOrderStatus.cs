namespace RalleTo.Domain.Enums;

/// <summary>
/// <c>PendingPayment</c> → <c>Paid</c> → <c>Fulfilled</c>, with
/// <c>Cancelled</c> or <c>Refunded</c> as alternative endings.
/// </summary>
public enum InventoryOrderStatus
{
    /// <summary>
    /// Zero value, so new orders start as awaiting payment.
    /// </summary>
    PendingPayment,
    Paid,
    Fulfilled,
    Cancelled,
    Refunded,
}
