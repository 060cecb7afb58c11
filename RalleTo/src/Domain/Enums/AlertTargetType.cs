/*
 * Two alert recipient kinds; Parent is value 0 and the default.
 */
namespace RalleTo.Domain.Enums;

public enum AlertTargetType { Parent, SchoolAdmin }
