/*
 * Three-way classification of a person: none, student or staff.
 */
namespace ZenbeZo.Desktop.Infrastructure;

public enum PersonKind { None, Student, Staff }
