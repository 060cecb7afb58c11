/*
 * Owner is value 2, after Admin at 0 and Staff at 1.
 */
namespace RalleTo.Domain.Enums;

public enum AssessOrgRole { Admin, Staff, Owner }
