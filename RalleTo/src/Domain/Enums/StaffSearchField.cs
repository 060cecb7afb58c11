/*
 * FirstName is value 0 and the default; EmployeeNumber is 3.
 */
namespace RalleTo.Domain.Enums;
public enum StaffSearchField { FirstName, LastName, Email, EmployeeNumber }
