/*
 * Monthly is value 0 and the default; Annual is 1.
 */
namespace RalleTo.Domain.Enums;

public enum AssessBillingCycle { Monthly, Annual }
