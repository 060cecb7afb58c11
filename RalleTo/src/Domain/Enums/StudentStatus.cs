/*
 * Student states; an unset value defaults to Active, which is 0.
 */
namespace RalleTo.Domain.Enums;

public enum StudentStatus
{
    Active = 0,
    Withdrawn = 1,
    Suspended = 2,
    Graduated = 3
}
