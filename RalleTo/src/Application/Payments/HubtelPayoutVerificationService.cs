/*
 * Verifies a bank or mobile-money payout destination for one school and returns the account
 * holder's name. Both public methods take the same path. GetCredentialsAsync loads the school's
 * stored payment account and either fails early with one fixed message or builds credentials. The
 * shared verification service then performs the lookup. ToResult turns its raw answer into a
 * success carrying the resolved name, or a failure carrying the provider's message. Nothing is
 * kept between calls beyond the injected database context, verification client and secret
 * protector.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Payments;

namespace RalleTo.Application.Payments;

/// <summary>
/// Reuses the Hubtel account-name verification endpoints
/// (<see cref="IHubtelVerificationService"/>) with the school's own
/// <c>SchoolHubtelAccount</c> credentials and translates the result into a
/// <see cref="Result{T}"/>.
/// </summary>
public class HubtelPayoutVerificationService : IHubtelPayoutVerificationService
{
    private readonly IApplicationDbContext _db;
    private readonly IHubtelVerificationService _hubtel;
    private readonly IHubtelSecretProtector _secretProtector;

    public HubtelPayoutVerificationService(
        IApplicationDbContext db,
        IHubtelVerificationService hubtel,
        IHubtelSecretProtector secretProtector)
    {
        _db = db;
        _hubtel = hubtel;
        _secretProtector = secretProtector;
    }

    public async Task<Result<ResolvedAccountDto>> VerifyBankAccountAsync(
        Guid schoolId, string bankCode, string accountNumber, CancellationToken cancellationToken = default)
    {
        Result<HubtelCredentials> credentials = await GetCredentialsAsync(schoolId, cancellationToken);
        // A credentials failure is passed straight through with its own errors, so the provider is
        // never called for a school whose account is missing or unverified.
        if (!credentials.Succeeded)
        {
            return Result<ResolvedAccountDto>.Failure(credentials.Errors);
        }

        HubtelVerificationResult result =
            await _hubtel.VerifyBankAccountAsync(credentials.Data, bankCode, accountNumber, cancellationToken);

        // The number in the returned DTO is the caller's input echoed back, not a value read from
        // the provider's answer.
        return ToResult(result, accountNumber);
    }

    public async Task<Result<ResolvedAccountDto>> VerifyMobileMoneyAsync(
        Guid schoolId, string channel, string phoneNumber, CancellationToken cancellationToken = default)
    {
        Result<HubtelCredentials> credentials = await GetCredentialsAsync(schoolId, cancellationToken);
        if (!credentials.Succeeded)
        {
            return Result<ResolvedAccountDto>.Failure(credentials.Errors);
        }

        HubtelVerificationResult result =
            await _hubtel.VerifyMobileMoneyAsync(credentials.Data, channel, phoneNumber, cancellationToken);

        return ToResult(result, phoneNumber);
    }

    private async Task<Result<HubtelCredentials>> GetCredentialsAsync(Guid schoolId, CancellationToken cancellationToken)
    {
        // This is a read-only lookup, so no change tracking is needed; when the school has no row,
        // account is null and the check below fails.
        SchoolHubtelAccount? account = await _db.SchoolHubtelAccounts.AsNoTracking()
            .FirstOrDefaultAsync(a => a.SchoolId == schoolId, cancellationToken);

        // Every condition must pass: the row exists, its status is Verified, and the key,
        // encrypted secret and merchant account are all non-null. An empty string still passes
        // these null checks.
        if (account is null
            || account.Status != HubtelAccountStatus.Verified
            || account.ApiKey is null
            || account.EncryptedApiSecret is null
            || account.MerchantAccount is null)
        {
            return Result<HubtelCredentials>.Failure(new[]
            {
                "Payout account verification needs this school's payment account to be set up and verified first."
            });
        }

        // The secret is decrypted only here, just before use, and is never stored unencrypted.
        return Result<HubtelCredentials>.Success(new HubtelCredentials(
            ApiKey: account.ApiKey,
            ApiSecret: _secretProtector.Unprotect(account.EncryptedApiSecret),
            MerchantAccountNumber: account.MerchantAccount));
    }

    private static Result<ResolvedAccountDto> ToResult(HubtelVerificationResult result, string accountNumber)
    {
        // A reported success with a blank name still counts as a failure, because there is no
        // holder name to return. For example, Success true with AccountName "  " yields the
        // provider's message, or the default text when that message is null.
        if (!result.Success || string.IsNullOrWhiteSpace(result.AccountName))
        {
            return Result<ResolvedAccountDto>.Failure(
                new[] { result.Message ?? "Could not verify this account." });
        }

        return Result<ResolvedAccountDto>.Success(new ResolvedAccountDto
        {
            AccountNumber = accountNumber,
            AccountName = result.AccountName
        });
    }
}
