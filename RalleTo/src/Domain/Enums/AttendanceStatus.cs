/*
 * Present is value 0, so an unset status reads as Present.
 */
namespace RalleTo.Domain.Enums;

public enum AttendanceStatus { Present, Absent, Excused }
