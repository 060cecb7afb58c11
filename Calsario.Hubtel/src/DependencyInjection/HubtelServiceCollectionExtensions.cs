using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Calsario.Hubtel.Invoices;
using Calsario.Hubtel.Payments;
using Calsario.Hubtel.Transactions;
using Calsario.Hubtel.Transfers;
using Calsario.Hubtel.Verification;
using Calsario.Hubtel.Webhooks;

namespace Calsario.Hubtel.DependencyInjection;

/// <summary>
/// Registers the Hubtel clients and callback parsers. Each client is a typed HttpClient, so every
/// instance gets its own HttpClient for the timeout and auth header the base client sets.
/// </summary>
public static class HubtelServiceCollectionExtensions
{
    /// <summary>
    /// Registers the payment and transaction-status clients, which share HubtelPaymentOptions, plus
    /// the facade and callback parser. Each call adds another Configure delegate. All of them run
    /// in order, so a later call wins for any value both set.
    /// </summary>
    public static IServiceCollection AddHubtelPayments(this IServiceCollection services, Action<HubtelPaymentOptions> configure)
    {
        services.Configure(configure);
        AddClient<IPaymentClient, PaymentClient, HubtelPaymentOptions>(services, (http, options, logger) => new PaymentClient(http, options, logger));
        AddClient<ITransactionClient, TransactionClient, HubtelPaymentOptions>(services, (http, options, logger) => new TransactionClient(http, options, logger));
        // Typed clients from AddHttpClient are transient, so this is kept transient and does not
        // outlive them.
        services.AddTransient<IHubtelClient, HubtelClient>();
        // Singleton: one parser instance is shared across all requests, so it must hold no
        // per-request state.
        services.AddSingleton<IHubtelCallbackParser, HubtelCallbackParser>();
        return services;
    }

    public static IServiceCollection AddHubtelInvoicing(this IServiceCollection services, Action<HubtelInvoiceOptions> configure)
    {
        services.Configure(configure);
        AddClient<IInvoiceClient, InvoiceClient, HubtelInvoiceOptions>(services, (http, options, logger) => new InvoiceClient(http, options, logger));
        services.AddSingleton<IInvoiceCallbackParser, InvoiceCallbackParser>();
        return services;
    }

    public static IServiceCollection AddHubtelVerificationApi(this IServiceCollection services, Action<HubtelVerificationOptions> configure)
    {
        services.Configure(configure);
        AddClient<IVerificationClient, VerificationClient, HubtelVerificationOptions>(services, (http, options, logger) => new VerificationClient(http, options, logger));
        return services;
    }

    public static IServiceCollection AddHubtelTransfers(this IServiceCollection services, Action<HubtelTransferOptions> configure)
    {
        services.Configure(configure);
        AddClient<ITransferClient, TransferClient, HubtelTransferOptions>(services, (http, options, logger) => new TransferClient(http, options, logger));
        services.AddSingleton<ITransferCallbackParser, TransferCallbackParser>();
        services.AddSingleton<IBalanceTransferCallbackParser, BalanceTransferCallbackParser>();
        return services;
    }

    /// <summary>
    /// Builds each typed client through the factory overload so its options and logger come from
    /// the container. The logger is optional: with no ILoggerFactory registered, the client gets
    /// null instead of a resolution failure. IOptions&lt;TOptions&gt; always resolves once
    /// Configure has run for that type.
    /// </summary>
    private static void AddClient<TClient, TImplementation, TOptions>(
        IServiceCollection services,
        Func<HttpClient, IOptions<TOptions>, ILogger?, TImplementation> create)
        where TClient : class
        where TImplementation : class, TClient
        where TOptions : class =>
        services.AddHttpClient<TClient, TImplementation>((http, provider) => create(
            http,
            provider.GetRequiredService<IOptions<TOptions>>(),
            provider.GetService<ILoggerFactory>()?.CreateLogger<TImplementation>()));
}
