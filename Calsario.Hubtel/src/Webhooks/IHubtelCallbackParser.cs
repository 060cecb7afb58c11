using Calsario.Hubtel.Webhooks.Models;

namespace Calsario.Hubtel.Webhooks;

/// <summary>Parses the body Hubtel posts to a payment callback URL.</summary>
public interface IHubtelCallbackParser
{
    HubtelCallback Parse(string payload);

    Task<HubtelCallback> ParseAsync(Stream payload, int maximumBodySize = 1024 * 1024, CancellationToken cancellationToken = default);
}
