/*
 * MobileMoney is 0 and Bank is 1, the reverse of HubtelBankChannelType's order.
 */
namespace RalleTo.Domain.Enums;

public enum HubtelRecipientKind
{
    MobileMoney,
    Bank,
}
