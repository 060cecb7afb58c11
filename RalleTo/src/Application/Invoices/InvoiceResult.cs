/*
 * Outcome of invoice creation, carrying the raw provider response as JSON.
 */
using System.Text.Json.Nodes;

namespace RalleTo.Application.Invoices;

public record InvoiceResult(string Reference, string PaymentUrl, JsonNode ProviderPayload, string? RequestCode);
