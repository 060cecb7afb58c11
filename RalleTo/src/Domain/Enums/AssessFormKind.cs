/*
 * Quiz is value 0 and the default; Survey is 1.
 */
namespace RalleTo.Domain.Enums;

public enum AssessFormKind { Quiz, Survey }
