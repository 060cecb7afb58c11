using Calsario.Hubtel.Webhooks.Models;

namespace Calsario.Hubtel.Webhooks;

/// <summary>Parses the body Hubtel posts to a transfer callback URL.</summary>
public interface ITransferCallbackParser
{
    TransferCallback Parse(string payload);

    Task<TransferCallback> ParseAsync(Stream payload, int maximumBodySize = 1024 * 1024, CancellationToken cancellationToken = default);
}
