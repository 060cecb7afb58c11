/*
 * Name is value 0 and the default; AdmissionNumber is 3.
 */
namespace RalleTo.Domain.Enums;

public enum ParentSearchCategory
{
    Name,
    Email,
    Phone,
    AdmissionNumber,
}
