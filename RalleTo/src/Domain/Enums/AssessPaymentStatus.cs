/*
 * Five payment states; Pending is 0 and the default, and Refunded is 4.
 */
namespace RalleTo.Domain.Enums;

public enum AssessPaymentStatus { Pending, Paid, Failed, Expired, Refunded }
