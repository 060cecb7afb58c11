/*
 * Trial is value 0 and the default; Paid and Custom follow.
 */
namespace RalleTo.Domain.Enums;

public enum AssessPlanKind { Trial, Paid, Custom }
