/*
 * SchoolAdmin is value 0, so the default role is SchoolAdmin, not Member.
 */
namespace RalleTo.Domain.Enums;
public enum SchoolUserRole { SchoolAdmin, Member }
