/*
 * MobileMoney is 0 and Bank is 1, the same order as AssessPayoutAccountKind.
 */
namespace RalleTo.Domain.Enums;

public enum AssessBookingPayoutKind { MobileMoney, Bank }
