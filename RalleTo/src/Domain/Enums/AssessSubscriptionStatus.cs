/*
 * Trial is value 0 and the default; Active is 1.
 */
namespace RalleTo.Domain.Enums;

public enum AssessSubscriptionStatus { Trial, Active }
