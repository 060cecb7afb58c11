/*
 * Digits is value 0 and the default; Letters is 1 and Mixed is 2.
 */
namespace RalleTo.Domain.Enums;

public enum AssessCodeStyle { Digits, Letters, Mixed }
