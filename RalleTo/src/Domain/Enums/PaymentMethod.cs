/*
 * Cash is value 0 and the default; Online is last, at 6.
 */
namespace RalleTo.Domain.Enums;
public enum PaymentMethod { Cash, MobileMoney, BankTransfer, Cheque, Card, Other, Online }
