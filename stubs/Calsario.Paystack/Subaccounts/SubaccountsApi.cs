// Stand-in for the Calsario.Paystack client library: POST /subaccount and PUT /subaccount/{code}.
using Calsario.Paystack.Models;
using Calsario.Paystack.Subaccounts.Models;

namespace Calsario.Paystack.Subaccounts;

public sealed class SubaccountsApi
{
    private readonly PaystackApi _api;

    internal SubaccountsApi(PaystackApi api) => _api = api;

    public Task<PaystackResponse<Subaccount>> CreateAsync(CreateSubaccountRequest request, CancellationToken cancellationToken = default)
        => _api.SendAsync<Subaccount>(HttpMethod.Post, "subaccount", request, cancellationToken);

    public Task<PaystackResponse<Subaccount>> UpdateAsync(string idOrCode, UpdateSubaccountRequest request, CancellationToken cancellationToken = default)
        => _api.SendAsync<Subaccount>(HttpMethod.Put, "subaccount/" + Uri.EscapeDataString(idOrCode), request, cancellationToken);
}
