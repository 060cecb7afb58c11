/*
 * Pending is value 0 and the default; Failed is 2.
 */
namespace RalleTo.Domain.Enums;

public enum SchoolTransferLineStatus { Pending, Success, Failed }
