/*
 * Full is value 0 and the default; None is 1.
 */
namespace RalleTo.Domain.Enums;

public enum AssessBookingRefundPolicy { Full, None }
