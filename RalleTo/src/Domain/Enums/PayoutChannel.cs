/*
 * MobileMoney is value 0 and the default; BankAccount is 1.
 */
namespace RalleTo.Domain.Enums;

public enum PayoutChannel { MobileMoney, BankAccount }
