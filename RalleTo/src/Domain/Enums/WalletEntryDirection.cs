/*
 * Wallet entry direction: Credit is 0 and the default, Debit 1.
 */
namespace RalleTo.Domain.Enums;

public enum WalletEntryDirection
{
    Credit = 0,
    Debit = 1
}
