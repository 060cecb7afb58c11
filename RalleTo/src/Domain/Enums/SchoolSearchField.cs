/*
 * Name is value 0 and the default; Email is 2.
 */
namespace RalleTo.Domain.Enums;
public enum SchoolSearchField { Name, Phone, Email }
