/*
 * Four student fields a search may target, numbered 0 to 3.
 */
namespace RalleTo.Domain.Enums;

public enum StudentSearchField
{
    FirstName = 0,
    LastName = 1,
    AdmissionNumber = 2,
    BillNumber = 3
}
