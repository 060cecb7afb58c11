namespace EvvoRix.Payments;

/// <summary>
/// The payment-processing seam (Paystack today). Mirrors the ISmsService/IEmailSender pattern:
/// an injected interface, and failures reported as a Result rather than thrown.
/// </summary>
public interface IPaymentService
{
    /// <summary>
    /// Starts a checkout. The amount is taken as given: the caller has already added any surcharge
    /// (use CalculateSurchargeMinor).
    /// </summary>
    Task<PaymentInitializeResult> InitializeTransactionAsync(
        PaymentInitializeRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>Looks up a transaction by reference. Used to confirm each verified webhook event.</summary>
    Task<PaymentVerifyResult> VerifyTransactionAsync(
        string reference,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Lists the banks or mobile-money networks a subaccount can be created on.
    /// `type` is "ghipss" or "mobile_money" (kept as a plain string so the payments types stay
    /// free of the domain enum).
    /// </summary>
    Task<IReadOnlyList<BankDto>> ListBanksAsync(string type, CancellationToken cancellationToken = default);

    /// <summary>
    /// Resolves a bank account number to its registered name, so the applicant confirms the
    /// right account before it is attached to their fee profile.
    /// </summary>
    Task<AccountResolveResult> ResolveAccountAsync(string bankCode, string accountNumber, CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates a Paystack subaccount and returns its code. Caller persists it on the school.
    /// </summary>
    Task<SubaccountResult> CreateSubaccountAsync(SubaccountRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates a subaccount in place and returns its code again. The body is the same shape as a create.
    /// </summary>
    Task<SubaccountResult> UpdateSubaccountAsync(string subaccountCode, SubaccountRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Verifies Paystack webhook notification signatures: raw HMAC-SHA512 of the exact request body
    /// with the secret key, and a constant-time comparison. The caller fails closed on a mismatch.
    /// </summary>
    bool VerifySignature(string rawBody, string signatureHeader);

    /// <summary>Lists subaccounts (inactive ones included), for the SchoolFee Partner directory.</summary>
    Task<SubaccountListResult> ListSubaccountsAsync(int page, int perPage, CancellationToken cancellationToken = default);

    /// <summary>Fetches one subaccount's full profile.</summary>
    Task<SubaccountFullResult> GetSubaccountAsync(string idOrCode, CancellationToken cancellationToken = default);

    /// <summary>Reads the platform's own account balance, per currency.</summary>
    Task<PaymentBalanceResult> GetBalanceAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Works in minor units, such as pesewas, to avoid rounding in decimals. The result is added to
    /// the amount before InitializeTransactionAsync is called.
    /// </summary>
    long CalculateSurchargeMinor(long amountMinor);
}
