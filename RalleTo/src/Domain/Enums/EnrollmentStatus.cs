/*
 * Six enrollment states; Active is value 0 and the default.
 */
namespace RalleTo.Domain.Enums;
public enum EnrollmentStatus { Active, Promoted, Repeated, Transferred, Withdrawn, Graduated }
