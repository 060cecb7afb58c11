/*
 * The explicit values 0 and 1 keep General and Homework fixed if the members are reordered.
 */
namespace RalleTo.Domain.Enums;

public enum AnnouncementCategory
{
    General = 0,
    Homework = 1,
}
