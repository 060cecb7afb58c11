/*
 * Creates a payment invoice through the Hubtel invoice client and returns its reference, payment
 * link and serialized response. CreateInvoiceAsync generates a local invoice number, resolves the
 * webhook callback address through BuildCallbackUrlAsync, builds a single-item request and
 * validates the reply. Client failures and incomplete replies are logged, then surfaced as
 * InvalidOperationException.
 */
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Common;
using Calsario.Hubtel;
using Calsario.Hubtel.Invoices;
using Calsario.Hubtel.Invoices.Models;

namespace RalleTo.Application.Invoices;

/// <summary>
/// Invoice provider backed by the <c>Calsario.Hubtel</c> invoices package.
/// </summary>
public class HubtelInvoiceProvider(
    IInvoiceClient invoices,
    IAppInformationService appInfo,
    IConfiguration config,
    ILogger<HubtelInvoiceProvider> logger) : IInvoiceProvider
{
    public async Task<InvoiceResult> CreateInvoiceAsync(
        string customerIdOrCode,
        string customerEmail,
        string customerPhone,
        string customerName,
        long amount,
        string description,
        DateTimeOffset dueAt,
        CancellationToken cancellationToken = default,
        string currency = "GHS")
    {
        // Produces 18 characters: "INV", a 12-digit UTC timestamp to the second, then
        // Random.Shared.Next(100, 999), which yields 100–998 because the upper bound is exclusive.
        var invoiceNumber = $"INV{DateTimeOffset.UtcNow:yyMMddHHmmss}{Random.Shared.Next(100, 999)}";
        // Resolved before the try block, so an invalid base address makes new Uri throw outside
        // the HubtelException handler.
        var callbackUrl = await BuildCallbackUrlAsync(cancellationToken);

        var request = new CreateInvoiceRequest
        {
            InvoiceNumber = invoiceNumber,
            DueDate = dueAt,
            CreatedBy = "Renvovex",
            CustomerName = string.IsNullOrWhiteSpace(customerName) ? customerEmail : customerName,
            CustomerPhoneNumber = customerPhone ?? string.Empty,
            CustomerEmail = customerEmail,
            Note = description,
            Items = new[]
            {
                new InvoiceItem
                {
                    // A 150-character description keeps its first 100 characters here, while Note
                    // still carries the full text.
                    Description = Truncate(description, 100),
                    Quantity = 1,
                    UnitPrice = amount
                }
            },
            CallbackUrl = new Uri(callbackUrl)
        };

        try
        {
            var response = await invoices.CreateAsync(request, cancellationToken);
            var invoiceId = response.Data?.InvoiceId;
            var paymentUrl = response.Data?.PaymentUrl;
            // This InvalidOperationException is not a HubtelException, so it bypasses the catch
            // below.
            if (string.IsNullOrWhiteSpace(invoiceId) || string.IsNullOrWhiteSpace(paymentUrl))
            {
                logger.LogError("Hubtel invoice response missing InvoiceId/PaymentUrl for {InvoiceNumber}.", invoiceNumber);
                throw new InvalidOperationException("Hubtel invoice creation response was missing invoiceId/paymentUrl.");
            }

            var providerPayloadNode = JsonSerializer.SerializeToNode(response);
            // RequestCode stays null for this provider.
            return new InvoiceResult(invoiceId, paymentUrl, providerPayloadNode, null);
        }
        catch (HubtelException ex)
        {
            // Only HubtelException is wrapped; other exceptions propagate unchanged.
            logger.LogError(ex, "Hubtel invoice creation failed for {InvoiceNumber}: {Message}", invoiceNumber, ex.Message);
            throw new InvalidOperationException("Hubtel invoice creation failed: " + ex.Message, ex);
        }
    }

    private async Task<string> BuildCallbackUrlAsync(CancellationToken cancellationToken)
    {
        // Lookup order is the app information store, then configuration, then a fixed default.
        var apiBaseUrl = await appInfo.GetStringAsync("ApiBaseUrl", cancellationToken)
                         ?? config["App:ApiBaseUrl"]
                         ?? "https://api.renvovex.example";
        // Trimming prevents a base ending in '/' from producing a double slash.
        return apiBaseUrl.TrimEnd('/') + "/webhooks/hubtel-invoice";
    }

    private static string Truncate(string value, int maxLength) =>
        value.Length <= maxLength ? value : value[..maxLength];
}
