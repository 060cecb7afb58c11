/*
 * Draft is value 0 and the default; Published is 1 and Cancelled is 2.
 */
namespace RalleTo.Domain.Enums;

public enum AssessEventStatus { Draft, Published, Cancelled }
