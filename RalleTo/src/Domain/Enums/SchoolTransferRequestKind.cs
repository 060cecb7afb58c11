/*
 * PayrollDisbursement is value 0 and the default; WalletWithdrawal is 1.
 */
namespace RalleTo.Domain.Enums;

public enum SchoolTransferRequestKind
{
    PayrollDisbursement,
    WalletWithdrawal,
}
