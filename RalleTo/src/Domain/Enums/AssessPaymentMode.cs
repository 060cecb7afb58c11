/*
 * Six payment modes; None is 0 and the default, and InvoicePayment is 5.
 */
namespace RalleTo.Domain.Enums;

public enum AssessPaymentMode { None, BeforeForm, AfterForm, EventTicket, BookingPayment, InvoicePayment }
