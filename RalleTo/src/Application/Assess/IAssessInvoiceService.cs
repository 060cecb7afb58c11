/*
 * Declares an organisation's invoicing: drafting, sending, voiding and payments, plus tax rates,
 * due reminders, a platform-wide listing and token-based public access. CreateAsync, SendAsync,
 * VoidAsync and both payment calls take the actor's name and optional user id; UpdateAsync and
 * DeleteAsync take neither. Token-keyed reads return SitOutcome, organisation-keyed ones Result.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.Assess;

public interface IAssessInvoiceService
{
    /// <summary>
    /// status and query are optional text filters; take is a row count.
    /// </summary>
    Task<InvoiceListDto> ListAsync(
        Guid organizationId,
        string? status,
        string? query,
        int take,
        CancellationToken cancellationToken = default);

    Task<Result<InvoiceDto>> GetAsync(
        Guid organizationId,
        Guid id,
        CancellationToken cancellationToken = default);

    Task<Result<InvoiceDto>> CreateAsync(
        Guid organizationId,
        SaveInvoiceRequest request,
        string by,
        Guid? userId,
        CancellationToken cancellationToken = default);

    Task<Result<InvoiceDto>> UpdateAsync(
        Guid organizationId,
        Guid id,
        SaveInvoiceRequest request,
        CancellationToken cancellationToken = default);

    Task<Result> DeleteAsync(
        Guid organizationId,
        Guid id,
        CancellationToken cancellationToken = default);

    Task<Result<InvoiceDto>> SendAsync(
        Guid organizationId,
        Guid id,
        string by,
        Guid? userId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The reason is optional, unlike the actor's name.
    /// </summary>
    Task<Result<InvoiceDto>> VoidAsync(
        Guid organizationId,
        Guid id,
        string? reason,
        string by,
        Guid? userId,
        CancellationToken cancellationToken = default);

    Task<Result<InvoiceDto>> RecordPaymentAsync(
        Guid organizationId,
        Guid id,
        RecordInvoicePaymentRequest request,
        string by,
        Guid? userId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Removes one payment by its own id within the invoice.
    /// </summary>
    Task<Result<InvoiceDto>> RemovePaymentAsync(
        Guid organizationId,
        Guid id,
        Guid paymentId,
        string by,
        Guid? userId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes no organisation id and returns an int count.
    /// </summary>
    Task<int> SendDueRemindersAsync(
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<TaxRateDto>> TaxRatesAsync(
        Guid organizationId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The id is optional, as in the discount service's SaveAsync.
    /// </summary>
    Task<Result<TaxRateDto>> SaveTaxRateAsync(
        Guid organizationId,
        Guid? id,
        SaveTaxRateRequest request,
        CancellationToken cancellationToken = default);

    Task<Result> DeleteTaxRateAsync(
        Guid organizationId,
        Guid id,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Platform-wide, with no organisation id, and paged by page and pageSize rather than take.
    /// </summary>
    Task<PlatformInvoicePageDto> PlatformListAsync(
        string? status,
        string? query,
        int page,
        int pageSize,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Synchronous; builds the invoice address from its id alone.
    /// </summary>
    string BuildInvoiceUrl(Guid invoiceId);

    /// <summary>Map a possibly-signed public token to its invoice id.</summary>
    Guid? ResolveToken(string? token);

    Task<SitOutcome<PublicInvoiceDto>> ByTokenAsync(
        string token,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// PDF bytes paired with a file name; PdfAsync returns the same pair in a Result for the
    /// organisation side.
    /// </summary>
    Task<SitOutcome<(byte[] Bytes, string FileName)>> PdfByTokenAsync(
        string token,
        CancellationToken cancellationToken = default);

    Task<Result<(byte[] Bytes, string FileName)>> PdfAsync(
        Guid organizationId,
        Guid id,
        CancellationToken cancellationToken = default);
}
