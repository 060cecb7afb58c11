/*
 * Contract for creating one invoice for a customer and returning an InvoiceResult.
 */
namespace RalleTo.Application.Invoices;

public interface IInvoiceProvider
{
    /// <summary>
    /// amount is a long, unlike the decimal amountMajor of IInvoiceService, and currency defaults
    /// to GHS.
    /// </summary>
    Task<InvoiceResult> CreateInvoiceAsync(
        string customerIdOrCode,
        string customerEmail,
        string customerPhone,
        string customerName,
        long amount,
        string description,
        DateTimeOffset dueAt,
        CancellationToken cancellationToken = default,
        string currency = "GHS");
}
