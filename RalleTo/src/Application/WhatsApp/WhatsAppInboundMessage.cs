/*
 * Carries one inbound WhatsApp message: sender and message ids are required, while text and
 * contact name may be absent.
 */
namespace RalleTo.Application.WhatsApp;

public record WhatsAppInboundMessage
{
    public required string WaId { get; init; }
    public required string MessageId { get; init; }
    public string? Text { get; init; }
    public string? ContactName { get; init; }
}
