/*
 * Picks the platform payment service at call time from a provider name, then resolves that service
 * from the dependency container.
 */
namespace RalleTo.Application.Common;

using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using EvvoRix.Payments;

/// <summary>Tenant-independent selection of the platform-level payment provider.
/// AppSettings wins, then config, then Paystack.</summary>
public class PlatformPaymentGatewayResolver : IPlatformPaymentGatewayResolver
{
    private readonly IAppInformationService _appInfo;
    private readonly IConfiguration _config;
    private readonly IServiceProvider _services;

    public PlatformPaymentGatewayResolver(IAppInformationService appInfo, IConfiguration config, IServiceProvider services)
    {
        _appInfo = appInfo;
        _config = config;
        _services = services;
    }

    public async Task<IPlatformPaymentService> GetAsync(CancellationToken cancellationToken = default)
    {
        // A stored app setting takes precedence over the "App:PlatformPaymentProvider" config key,
        // and "Paystack" is used when neither has a value.
        var active = await _appInfo.GetStringAsync("PlatformPaymentProvider", cancellationToken)
            ?? _config["App:PlatformPaymentProvider"]
            ?? "Paystack";

        // Matching is exact and case-sensitive, so "paystack" throws NotSupportedException. A new
        // provider needs both a new arm here and a container registration, because
        // GetRequiredService throws when the service is missing.
        return active switch
        {
            "Paystack" => _services.GetRequiredService<PaystackService>(),
            _ => throw new NotSupportedException($"Platform payment provider '{active}' is not implemented yet."),
        };
    }
}
