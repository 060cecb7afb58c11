/*
 * Groups the payment and transaction clients supplied by the caller behind one IHubtelClient and
 * exposes each one, unchanged, through a read-only property.
 */
using Calsario.Hubtel.Payments;
using Calsario.Hubtel.Transactions;

namespace Calsario.Hubtel;

internal sealed class HubtelClient : IHubtelClient
{
    public HubtelClient(IPaymentClient payments, ITransactionClient transactions)
    {
        Payments = payments;
        Transactions = transactions;
    }

    public IPaymentClient Payments { get; }
    public ITransactionClient Transactions { get; }
}
