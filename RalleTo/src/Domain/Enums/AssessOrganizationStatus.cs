/*
 * Five organization states; Pending is value 0 and the default.
 */
namespace RalleTo.Domain.Enums;

public enum AssessOrganizationStatus { Pending, AwaitingPayment, Approved, Suspended, Rejected }
