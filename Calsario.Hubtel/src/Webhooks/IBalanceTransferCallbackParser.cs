using Calsario.Hubtel.Webhooks.Models;

namespace Calsario.Hubtel.Webhooks;

/// <summary>Parses the body Hubtel posts to a balance-transfer callback URL.</summary>
public interface IBalanceTransferCallbackParser
{
    BalanceTransferCallback Parse(string payload);

    Task<BalanceTransferCallback> ParseAsync(Stream payload, int maximumBodySize = 1024 * 1024, CancellationToken cancellationToken = default);
}
