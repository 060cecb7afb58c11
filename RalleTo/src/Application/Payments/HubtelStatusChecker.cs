/*
 * Looks up one transaction's status with the payment provider, using the school's stored
 * credentials, and passes the outcome to the callback processor. CheckAndFinalizeAsync loads the
 * account, decrypts the secret, calls the status endpoint, maps the status text to a success flag
 * and hands that flag on. It returns whether the payment counts as paid.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using EvvoRix.Payments;
using Microsoft.Extensions.Logging;

namespace RalleTo.Application.Payments;

public class HubtelStatusChecker : IHubtelStatusChecker
{
    private readonly IApplicationDbContext _db;
    private readonly IHubtelPaymentService _hubtel;
    private readonly IHubtelSecretProtector _secretProtector;
    private readonly IHubtelCallbackProcessor _processor;
    private readonly ILogger<HubtelStatusChecker> _logger;

    public HubtelStatusChecker(
        IApplicationDbContext db,
        IHubtelPaymentService hubtel,
        IHubtelSecretProtector secretProtector,
        IHubtelCallbackProcessor processor,
        ILogger<HubtelStatusChecker> logger)
    {
        _db = db;
        _hubtel = hubtel;
        _secretProtector = secretProtector;
        _processor = processor;
        _logger = logger;
    }

    public async Task<bool> CheckAndFinalizeAsync(Guid schoolId, string reference, CancellationToken cancellationToken = default)
    {
        var account = await _db.SchoolHubtelAccounts
            .FirstOrDefaultAsync(a => a.SchoolId == schoolId, cancellationToken);

        // Unlike payout verification, this does not check the account's status; only the key,
        // encrypted secret and merchant account must be present. Missing credentials are logged
        // and return false without calling the provider.
        if (account is null || account.ApiKey is null || account.EncryptedApiSecret is null || account.MerchantAccount is null)
        {
            _logger.LogWarning(
                "HubtelStatusChecker: school {SchoolId} has no usable SchoolHubtelAccount credentials for reference {Reference}.",
                schoolId, reference);
            return false;
        }

        var credentials = new HubtelCredentials(
            ApiKey: account.ApiKey,
            ApiSecret: _secretProtector.Unprotect(account.EncryptedApiSecret),
            MerchantAccountNumber: account.MerchantAccount);

        HubtelStatusCheckData? data = await _hubtel.CheckTransactionStatusAsync(credentials, reference, cancellationToken);
        // A null response returns false without invoking the processor, so nothing is recorded for
        // that reference.
        if (data is null)
        {
            return false;
        }

        // Only the status text Paid, in any letter case, counts as success. For example, "paid"
        // gives true, while "Pending" gives false and is still passed on as unsuccessful.
        bool isSuccessful = string.Equals(data.Status, "Paid", StringComparison.OrdinalIgnoreCase);

        // The provider's client reference takes precedence, and the caller's reference is used
        // when the provider's is null.
        await _processor.ProcessAsync(
            clientReference: data.ClientReference ?? reference,
            isSuccessful: isSuccessful,
            channel: data.PaymentMethod,
            cancellationToken: cancellationToken);

        return isSuccessful;
    }
}
