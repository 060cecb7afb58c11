/*
 * MobileMoney is 0 and Bank is 1, matching AssessBookingPayoutKind's order.
 */
namespace RalleTo.Domain.Enums;

public enum AssessPayoutAccountKind { MobileMoney, Bank }
