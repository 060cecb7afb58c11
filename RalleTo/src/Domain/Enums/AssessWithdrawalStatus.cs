/*
 * Processing (3) and Failed (4) come after Paid and Rejected numerically.
 */
namespace RalleTo.Domain.Enums;

public enum AssessWithdrawalStatus { Requested, Paid, Rejected, Processing, Failed }
