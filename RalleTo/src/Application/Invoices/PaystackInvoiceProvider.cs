/*
 * Issues a payment request invoice through Paystack's HTTP API. The caller's value is used
 * directly as the customer code only when it starts with "CUS_". Otherwise a customer is first
 * created from the email, name and phone, and the returned code is used. The payment request then
 * posts customer, amount, description, an ISO 8601 due date and upper-cased currency. Its response
 * is read tolerantly into an InvoiceResult holding an external id, a payment page URL, the raw
 * JSON and the request code.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Options;
using EvvoRix.Payments;

namespace RalleTo.Application.Invoices;

/// <summary>
/// Paystack invoice provider: find or create customer (POST /customer), then create payment request
/// with that customer and amount => one invoice per customer per transaction(amount).
/// </summary>
public class PaystackInvoiceProvider : IInvoiceProvider
{
    private readonly IHttpClientFactory _http;
    private readonly PaystackSettings _settings;

    public PaystackInvoiceProvider(IHttpClientFactory http, IOptions<PaystackSettings> settings)
    {
        _http = http;
        _settings = settings.Value;
    }

    public async Task<InvoiceResult> CreateInvoiceAsync(
        string customerIdOrCode,
        string? customerEmail,
        string? customerPhone,
        string? customerName,
        long amount,
        string? description,
        DateTimeOffset dueAt,
        CancellationToken cancellationToken = default,
        string currency = "GHS")
    {
        // The named client gets its base address and bearer secret key from settings on each call.
        var client = _http.CreateClient("Paystack");
        client.BaseAddress = new Uri(_settings.BaseUrl);
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _settings.SecretKey);

        string customerCode = customerIdOrCode;
        if (string.IsNullOrWhiteSpace(customerIdOrCode) || !customerIdOrCode.StartsWith("CUS_"))
        {
            // first_name falls back to the email when no name is given.
            var createCustomerReq = new
            {
                email = customerEmail!,
                first_name = string.IsNullOrWhiteSpace(customerName) ? customerEmail : customerName,
                phone = customerPhone
            };
            using var customerResponse = await client.PostAsJsonAsync("/customer", createCustomerReq, cancellationToken);
            // A non-success status throws, so no payment request is attempted for a failed
            // customer creation.
            customerResponse.EnsureSuccessStatusCode();
            var customerJson = await customerResponse.Content.ReadFromJsonAsync<JsonNode>(cancellationToken);
            // If the response lacks data.customer_code, the original input is sent as the customer
            // instead.
            customerCode = customerJson?["data"]?.AsObject()?["customer_code"]?.ToString() ?? customerIdOrCode;
        }

        var body = new
        {
            customer = customerCode,
            amount,
            description,
            due_date = dueAt.ToString("o"),
            currency = currency.ToUpperInvariant()
        };

        using var res = await client.PostAsJsonAsync("/paymentrequest", body, cancellationToken);
        res.EnsureSuccessStatusCode();

        var json = await res.Content.ReadFromJsonAsync<JsonNode>(cancellationToken);
        var data = json?["data"]?.AsObject();
        // Prefers invoice_number, then id, then a fresh GUID in 32-character hex form, so the
        // external id is never null.
        var externalId = data?["invoice_number"]?.ToString() ?? data?["id"]?.ToString() ?? Guid.NewGuid().ToString("N");
        var requestCode = data?["request_code"]?.ToString();
        // Takes the first present of short_url, hosted_link, hosted_page and pdf_url, otherwise
        // empty.
        var pageUrl = data?["short_url"]?.ToString() ?? data?["hosted_link"]?.ToString() ?? data?["hosted_page"]?.ToString() ?? data?["pdf_url"]?.ToString() ?? string.Empty;
        // Fallback joins the configured link base and request code with exactly one slash, for
        // example base "pay/" and code "ABC" give "pay/ABC".
        if (string.IsNullOrWhiteSpace(pageUrl) && !string.IsNullOrWhiteSpace(_settings.InvoicePaymentLinkUrl) && !string.IsNullOrWhiteSpace(requestCode))
            pageUrl = _settings.InvoicePaymentLinkUrl.TrimEnd('/') + "/" + requestCode;

        return new InvoiceResult(externalId, pageUrl, json, requestCode);
    }
}
