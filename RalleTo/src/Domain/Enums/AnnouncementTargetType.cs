/*
 * Four announcement audiences; AllStudents is value 0 and the default.
 */
namespace RalleTo.Domain.Enums;

public enum AnnouncementTargetType
{
    AllStudents,
    ClassRoom,
    SpecificStudents,
    SpecificStaff,
}
