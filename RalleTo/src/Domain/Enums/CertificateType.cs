/*
 * Six certificate types; Bece is value 5, listed after Other.
 */
namespace RalleTo.Domain.Enums;

public enum CertificateType { Graduation, AcademicExcellence, Attendance, Conduct, Other, Bece }
