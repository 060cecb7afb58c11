// Stand-in for the Calsario.Paystack client library: POST /transaction/initialize and
// GET /transaction/verify/{reference}.
using Calsario.Paystack.Models;
using Calsario.Paystack.Transactions.Models;

namespace Calsario.Paystack.Transactions;

public sealed class TransactionsApi
{
    private readonly PaystackApi _api;

    internal TransactionsApi(PaystackApi api) => _api = api;

    public Task<PaystackResponse<TransactionInitialization>> InitializeAsync(InitializeTransactionRequest request, CancellationToken cancellationToken = default)
        => _api.SendAsync<TransactionInitialization>(HttpMethod.Post, "transaction/initialize", request, cancellationToken);

    public Task<PaystackResponse<Transaction>> VerifyAsync(string reference, CancellationToken cancellationToken = default)
        => _api.SendAsync<Transaction>(HttpMethod.Get, "transaction/verify/" + Uri.EscapeDataString(reference), null, cancellationToken);
}
