/*
 * Two check-in kinds; Admit is value 0 and the default, Undo is 1.
 */
namespace RalleTo.Domain.Enums;

public enum AssessCheckInKind { Admit, Undo }
