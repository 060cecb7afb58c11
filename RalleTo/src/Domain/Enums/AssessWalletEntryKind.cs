/*
 * Five wallet entry kinds; Sale is value 0 and Adjustment is 4.
 */
namespace RalleTo.Domain.Enums;

public enum AssessWalletEntryKind { Sale, Refund, Withdrawal, WithdrawalReversal, Adjustment }
