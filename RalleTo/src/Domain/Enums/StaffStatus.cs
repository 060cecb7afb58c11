/*
 * Active is value 0, so an unset status reads as Active.
 */
namespace RalleTo.Domain.Enums;

public enum StaffStatus { Active, Withdrawn, Suspended }
