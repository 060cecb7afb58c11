using RalleTo.Application.Common;

namespace RalleTo.Application.Payments;

/// <summary>
/// Live name-lookup for a school's disbursement destination, via Hubtel's own API.
/// </summary>
public interface IHubtelPayoutVerificationService
{
    /// <summary>
    /// Both lookups are scoped by schoolId and return the resolved account details.
    /// </summary>
    Task<Result<ResolvedAccountDto>> VerifyBankAccountAsync(Guid schoolId, string bankCode, string accountNumber, CancellationToken cancellationToken = default);
    Task<Result<ResolvedAccountDto>> VerifyMobileMoneyAsync(Guid schoolId, string channel, string phoneNumber, CancellationToken cancellationToken = default);
}
