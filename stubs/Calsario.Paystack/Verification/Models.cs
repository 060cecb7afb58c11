// Stand-in for the Calsario.Paystack client library: the resolved-account model.
namespace Calsario.Paystack.Verification.Models;

public sealed class ResolvedAccount
{
    public string? AccountNumber { get; init; }
    public string? AccountName { get; init; }
}
