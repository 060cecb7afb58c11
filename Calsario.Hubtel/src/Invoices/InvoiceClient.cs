/*
 * Creates simple and repeat invoices and checks invoice status through the base client's PostAsync
 * and GetAsync. Each create call runs the shared Validate rules, picks a callback URL, builds an
 * anonymous payload and posts it to a path scoped by the escaped collection account number. The
 * base class takes the options as credentials for the timeout and Basic auth. This class keeps
 * them for the base address, the account number and the default callback URL.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Calsario.Hubtel.Internal;
using Calsario.Hubtel.Invoices.Models;

namespace Calsario.Hubtel.Invoices;

internal sealed class InvoiceClient : HubtelApiClient, IInvoiceClient
{
    private readonly HubtelInvoiceOptions _options;
    private readonly Uri _baseAddress;

    /// <summary>
    /// RequireOptions runs inside the base constructor call, so a null options argument throws
    /// ArgumentNullException before the base class reads any credentials.
    /// </summary>
    public InvoiceClient(
        HttpClient httpClient,
        IOptions<HubtelInvoiceOptions> options,
        ILogger? logger = null)
        : base(httpClient, RequireOptions(options), logger)
    {
        _options = options.Value;
        // Trailing slashes are trimmed and exactly one is added, so relative paths append to the
        // base path. Without the slash, a base ending in "/root" would lose "root" when a relative
        // path is resolved against it.
        _baseAddress = new Uri(_options.BaseAddress.AbsoluteUri.TrimEnd('/') + "/");
    }

    protected override string ErrorSourceName => "Hubtel Invoicing";

    public Task<InvoiceResponse<IssuedInvoice>> CreateAsync(
        CreateInvoiceRequest request,
        CancellationToken cancellationToken = default)
    {
        Validate(request);
        // The request's own CallbackUrl wins over the configured default; with neither, the call
        // throws before any HTTP request is made.
        var callbackUrl = request.CallbackUrl
            ?? _options.CallbackUrl
            ?? throw new ArgumentException("An invoice callback URL is required.", nameof(request));

        // Property names are already camelCase. Null optional fields such as customerEmail or
        // discounts are left out of the JSON by the shared options. The due date goes out in
        // round-trip ISO 8601 form with its offset.
        var payload = new
        {
            invoiceNumber = request.InvoiceNumber,
            dueDate = request.DueDate.ToString("O"),
            createdBy = request.CreatedBy,
            customerName = request.CustomerName,
            customerPhoneNumber = request.CustomerPhoneNumber,
            customerEmail = request.CustomerEmail,
            note = request.Note,
            items = request.Items,
            discounts = request.Discounts,
            fees = request.Fees,
            appliedTaxes = request.AppliedTaxes,
            callbackUrl = callbackUrl.ToString()
        };

        return PostAsync<InvoiceResponse<IssuedInvoice>>(
            BuildEndpoint($"api/v2.0/invoice/{AccountSegment}/simple"),
            payload,
            cancellationToken);
    }

    public Task<InvoiceResponse<IssuedInvoice>> CreateRepeatAsync(
        RepeatInvoiceRequest request,
        CancellationToken cancellationToken = default)
    {
        Validate(request);
        // Frequency is required only for repeat invoices, so it is checked here on top of the
        // shared rules, and its text is passed through unchanged.
        ArgumentException.ThrowIfNullOrWhiteSpace(request.Frequency, nameof(request));
        var callbackUrl = request.CallbackUrl
            ?? _options.CallbackUrl
            ?? throw new ArgumentException("An invoice callback URL is required.", nameof(request));

        var payload = new
        {
            invoiceNumber = request.InvoiceNumber,
            dueDate = request.DueDate.ToString("O"),
            createdBy = request.CreatedBy,
            customerName = request.CustomerName,
            customerPhoneNumber = request.CustomerPhoneNumber,
            customerEmail = request.CustomerEmail,
            note = request.Note,
            items = request.Items,
            frequency = request.Frequency,
            shouldBeAutoDebited = request.ShouldBeAutoDebited,
            discounts = request.Discounts,
            fees = request.Fees,
            appliedTaxes = request.AppliedTaxes,
            callbackUrl = callbackUrl.ToString()
        };

        return PostAsync<InvoiceResponse<IssuedInvoice>>(
            BuildEndpoint($"api/v2.0/invoice/{AccountSegment}/repeat"),
            payload,
            cancellationToken);
    }

    public Task<InvoiceResponse<InvoiceTransactionStatus>> GetStatusAsync(
        string invoiceId,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(invoiceId);
        // The invoice id is escaped, so a value containing "/" stays a single path segment.
        return GetAsync<InvoiceResponse<InvoiceTransactionStatus>>(
            BuildEndpoint($"api/v2.0/invoice/{AccountSegment}/{Uri.EscapeDataString(invoiceId)}/status-check"),
            cancellationToken);
    }

    /// <summary>
    /// Escaped on every access, so an account number with reserved characters stays within one
    /// segment.
    /// </summary>
    private string AccountSegment => Uri.EscapeDataString(_options.CollectionAccountNumber);

    private Uri BuildEndpoint(string relativePath) => new(_baseAddress, relativePath);

    /// <summary>
    /// The required keyword only forces these members to be set. This rejects the null, empty or
    /// whitespace text that it still allows.
    /// </summary>
    private static void Validate(InvoiceRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentException.ThrowIfNullOrWhiteSpace(request.InvoiceNumber, nameof(request));
        ArgumentException.ThrowIfNullOrWhiteSpace(request.CreatedBy, nameof(request));
        ArgumentException.ThrowIfNullOrWhiteSpace(request.CustomerName, nameof(request));
        ArgumentException.ThrowIfNullOrWhiteSpace(request.CustomerPhoneNumber, nameof(request));

        // An unset DateTimeOffset (its default value) counts as a missing due date.
        if (request.DueDate == default)
        {
            throw new ArgumentException("An invoice due date is required.", nameof(request));
        }

        if (request.Items.Count == 0)
        {
            throw new ArgumentException("At least one invoice item is required.", nameof(request));
        }

        // A quantity of 0 is rejected, but a unit price of 0 passes.
        if (request.Items.Any(item =>
            string.IsNullOrWhiteSpace(item.Description) ||
            item.Quantity <= 0 ||
            item.UnitPrice < 0))
        {
            throw new ArgumentException(
                "Invoice items require a description, positive quantity, and non-negative unit price.",
                nameof(request));
        }
    }

    private static HubtelInvoiceOptions RequireOptions(IOptions<HubtelInvoiceOptions> options)
    {
        ArgumentNullException.ThrowIfNull(options);
        return options.Value;
    }
}
