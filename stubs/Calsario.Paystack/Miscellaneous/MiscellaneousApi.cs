// Stand-in for the Calsario.Paystack client library: GET /bank.
using Calsario.Paystack.Miscellaneous.Models;
using Calsario.Paystack.Models;

namespace Calsario.Paystack.Miscellaneous;

public sealed class MiscellaneousApi
{
    private readonly PaystackApi _api;

    internal MiscellaneousApi(PaystackApi api) => _api = api;

    public Task<PaystackResponse<IReadOnlyList<Bank>>> ListBanksAsync(BankListOptions options, CancellationToken cancellationToken = default)
        => _api.SendAsync<IReadOnlyList<Bank>>(
            HttpMethod.Get,
            "bank?" + PaystackApi.Query(
                ("country", options.Country),
                ("currency", options.Currency),
                ("type", options.Type),
                ("perPage", options.PerPage)),
            null,
            cancellationToken);
}
