/*
 * Seven form field types; Text is value 0 and the default.
 */
namespace RalleTo.Domain.Enums;

public enum AssessFieldType { Text, LongText, Number, Email, Phone, Date, Dropdown }
