/*
 * Two statutory payment kinds: Ssnit is 0, Paye is 1.
 */
namespace RalleTo.Domain.Enums;

public enum StatutoryPaymentType
{
    Ssnit = 0,
    Paye = 1
}
