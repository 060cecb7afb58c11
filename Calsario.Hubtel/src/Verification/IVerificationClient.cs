using Calsario.Hubtel.Verification.Models;

namespace Calsario.Hubtel.Verification;

/// <summary>Looks up the account holder's name for a bank account or mobile-money wallet.</summary>
public interface IVerificationClient
{
    Task<VerificationResult> VerifyBankAccountAsync(string bankCode, string accountNumber, CancellationToken cancellationToken = default);

    Task<VerificationResult> VerifyMobileMoneyAsync(string channel, string customerMsisdn, CancellationToken cancellationToken = default);
}
