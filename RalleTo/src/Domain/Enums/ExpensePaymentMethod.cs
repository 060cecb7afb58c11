/*
 * BankTransfer is 1 here but 2 in PaymentMethod, so numeric values don't carry across.
 */
namespace RalleTo.Domain.Enums;

public enum ExpensePaymentMethod { Cash, BankTransfer, MobileMoney, Cheque }
