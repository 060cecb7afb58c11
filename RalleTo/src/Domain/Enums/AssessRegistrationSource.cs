/*
 * Online is value 0 and the default; Staff and WalkIn follow.
 */
namespace RalleTo.Domain.Enums;

public enum AssessRegistrationSource { Online, Staff, WalkIn }
