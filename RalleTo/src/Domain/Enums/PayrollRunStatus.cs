/*
 * Draft is value 0 and the default, followed by Approved at 1 and Completed at 2.
 */
namespace RalleTo.Domain.Enums;

public enum PayrollRunStatus { Draft, Approved, Completed }
