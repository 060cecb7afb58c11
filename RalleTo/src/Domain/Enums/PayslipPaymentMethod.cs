/*
 * Cash is value 0 and the default; the two transfer methods are 4 and 5.
 */
namespace RalleTo.Domain.Enums;

public enum PayslipPaymentMethod { Cash, BankTransfer, MobileMoney, Cheque, HubtelDisbursement, PaystackTransfer }
