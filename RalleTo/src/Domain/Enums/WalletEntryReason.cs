/*
 * Five wallet entry reasons, each explicitly numbered from 0 to 4.
 */
namespace RalleTo.Domain.Enums;

public enum WalletEntryReason
{
    FeePayment = 0,
    AdmissionPayment = 1,
    StoreOrder = 2,
    PayrollDisbursement = 3,
    WalletWithdrawal = 4
}
