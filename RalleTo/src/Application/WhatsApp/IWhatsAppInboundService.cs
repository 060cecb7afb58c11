namespace RalleTo.Application.WhatsApp;

/// <summary>
/// Handling for an already-normalized inbound WhatsApp message.
/// </summary>
public interface IWhatsAppInboundService
{
    Task HandleMessageAsync(WhatsAppInboundMessage message, CancellationToken cancellationToken = default);
}
