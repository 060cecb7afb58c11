/*
 * Percent is 0 here but 1 in AssessBookingDepositKind, so casting one enum to the other swaps
 * meaning.
 */
namespace RalleTo.Domain.Enums;

public enum AssessBookingDiscountKind { Percent, Fixed }
