// Stand-in for the Calsario.Paystack client library: GET /bank/resolve.
using Calsario.Paystack.Models;
using Calsario.Paystack.Verification.Models;

namespace Calsario.Paystack.Verification;

public sealed class VerificationApi
{
    private readonly PaystackApi _api;

    internal VerificationApi(PaystackApi api) => _api = api;

    public Task<PaystackResponse<ResolvedAccount>> ResolveAccountAsync(string accountNumber, string bankCode, CancellationToken cancellationToken = default)
        => _api.SendAsync<ResolvedAccount>(
            HttpMethod.Get,
            "bank/resolve?" + PaystackApi.Query(("account_number", accountNumber), ("bank_code", bankCode)),
            null,
            cancellationToken);
}
