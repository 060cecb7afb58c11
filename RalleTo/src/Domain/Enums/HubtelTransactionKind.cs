/*
 * BalanceTransfer is value 0 and the default; SendMoney is 1 and SendToBank is 2.
 */
namespace RalleTo.Domain.Enums;

public enum HubtelTransactionKind
{
    BalanceTransfer,
    SendMoney,
    SendToBank,
}
