using System.Threading;
using System.Threading.Tasks;

namespace EvvoRix.Payments;

/// <summary>
/// Hubtel's name-resolution for bank accounts and mobile-money numbers, using the given credentials.
/// </summary>
public interface IHubtelVerificationService
{
    /// <summary>
    /// Each method returns the name the provider has on record, for the person to confirm before
    /// any money moves.
    /// </summary>
    Task<HubtelVerificationResult> VerifyBankAccountAsync(HubtelCredentials credentials, string bankCode, string accountNumber, CancellationToken cancellationToken = default);
    /// <summary>
    /// The channel names the mobile-money network the number is looked up on.
    /// </summary>
    Task<HubtelVerificationResult> VerifyMobileMoneyAsync(HubtelCredentials credentials, string channel, string customerMsisdn, CancellationToken cancellationToken = default);
}
