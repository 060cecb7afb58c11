/*
 * Fixed is value 0 here, the reverse of AssessBookingDiscountKind's order.
 */
namespace RalleTo.Domain.Enums;

public enum AssessBookingDepositKind { Fixed, Percent }
