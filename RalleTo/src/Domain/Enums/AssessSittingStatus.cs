/*
 * Draft is value 0 and the default; Published and Closed follow.
 */
namespace RalleTo.Domain.Enums;

public enum AssessSittingStatus { Draft, Published, Closed }
