/*
 * PendingPayment is value 3, not 0; the default status is Going.
 */
namespace RalleTo.Domain.Enums;

public enum AssessRegistrationStatus { Going, Waitlisted, Cancelled, PendingPayment }
