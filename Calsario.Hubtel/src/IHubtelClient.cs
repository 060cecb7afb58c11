using Calsario.Hubtel.Payments;
using Calsario.Hubtel.Transactions;

namespace Calsario.Hubtel;

/// <summary>Single entry point exposing the payment and transaction clients.</summary>
public interface IHubtelClient
{
    IPaymentClient Payments { get; }
    ITransactionClient Transactions { get; }
}
