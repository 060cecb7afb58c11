/*
 * Five invoice states, numbered from Draft at 0 through Void at 4.
 */
namespace RalleTo.Domain.Enums;

public enum AssessInvoiceStatus { Draft, Sent, PartiallyPaid, Paid, Void }
