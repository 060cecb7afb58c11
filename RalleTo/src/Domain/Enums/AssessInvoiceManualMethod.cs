namespace RalleTo.Domain.Enums;

/// <summary>
/// How an organiser records that they've received an invoice's payment
/// manually, outside the gateway flow.
/// </summary>
public enum AssessInvoiceManualMethod { Cash, BankTransfer, MobileMoney, Cheque, Other }
