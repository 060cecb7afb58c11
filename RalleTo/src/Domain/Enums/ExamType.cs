/*
 * Bece is the only member, so it is also the default value.
 */
namespace RalleTo.Domain.Enums;

public enum ExamType
{
    Bece,
}
