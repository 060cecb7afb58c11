// Stand-in for the Calsario.Paystack client library: transfers (POST /transfer/bulk,
// GET /transfer/verify/{reference}), recipients (POST /transferrecipient) and the balance
// (GET /balance).
using Calsario.Paystack.Models;
using Calsario.Paystack.Transfers.Models;

namespace Calsario.Paystack.Transfers;

public sealed class TransfersApi
{
    private readonly PaystackApi _api;

    internal TransfersApi(PaystackApi api) => _api = api;

    public Task<PaystackResponse<IReadOnlyList<BulkTransferResult>>> BulkInitiateAsync(BulkTransferRequest request, CancellationToken cancellationToken = default)
        => _api.SendAsync<IReadOnlyList<BulkTransferResult>>(HttpMethod.Post, "transfer/bulk", request, cancellationToken);

    public Task<PaystackResponse<Transfer>> VerifyAsync(string reference, CancellationToken cancellationToken = default)
        => _api.SendAsync<Transfer>(HttpMethod.Get, "transfer/verify/" + Uri.EscapeDataString(reference), null, cancellationToken);
}

public sealed class TransferRecipientsApi
{
    private readonly PaystackApi _api;

    internal TransferRecipientsApi(PaystackApi api) => _api = api;

    public Task<PaystackResponse<TransferRecipient>> CreateAsync(CreateTransferRecipientRequest request, CancellationToken cancellationToken = default)
        => _api.SendAsync<TransferRecipient>(HttpMethod.Post, "transferrecipient", request, cancellationToken);
}

public sealed class TransferControlApi
{
    private readonly PaystackApi _api;

    internal TransferControlApi(PaystackApi api) => _api = api;

    public Task<PaystackResponse<IReadOnlyList<BalanceEntry>>> CheckBalanceAsync(CancellationToken cancellationToken = default)
        => _api.SendAsync<IReadOnlyList<BalanceEntry>>(HttpMethod.Get, "balance", null, cancellationToken);
}
