namespace EvvoRix.Payments;

/// <summary>
/// Centralised Hubtel API endpoints. Keeping them in one place avoids the same
/// URL strings drifting apart across RenvovexPayments and RenvovexOrders.
///
/// Hubtel APIs covered:
///  - Receive Money (Invoice).
///  - Payment Status Check: poll the status of an invoice transaction.
///  - Verification: confirm a bank account or a mobile-money number before paying.
///  - Send Money: disburse funds to a mobile-money wallet or a bank account.
///  - Send Money Status Check: poll the status of a disbursement.
///  - Inter-Transfer / Balance.
/// </summary>
public static class HubtelUrls
{
    // -- Receive Money (Invoice) --------------------------------------------

    public const string InvoiceUrlTemplate =
        "https://invoicing.hubtel.com/api/v2.0/invoice/{Collection_Account_Number}/simple";

    // -- Payment Status Check -----------------------------------------------

    public const string StatusCheckUrlTemplate =
        "https://api-txnstatus.hubtel.com/transactions/{Collection_Account_Number}/status";

    // -- Verification (account lookup before payment) -----------------------

    /// <summary>Look up the account holder's name for a bank account before routing a payment.</summary>
    public const string BankVerificationUrlTemplate =
        "https://rnv.hubtel.com/v2/merchantaccount/merchants/{Collection_Account_Number}/bank/verify/{BankCode}/{AccountNumber}";

    /// <summary>Look up the account holder's name for a mobile-money number.</summary>
    public const string MobileMoneyVerificationUrlTemplate =
        "https://rnv.hubtel.com/v2/merchantaccount/merchants/{Collection_Account_Number}/mobilemoney/verify";

    // -- Send Money (disbursements) -----------------------------------------

    public const string SendMoneyUrlTemplate =
        "https://smp.hubtel.com/api/merchants/{Disbursement_Account_Number}/send/mobilemoney";

    /// <summary>
    /// The bank code becomes a path segment, so it is escaped like the account number.
    /// </summary>
    public const string SendToBankUrlTemplate =
        "https://smp.hubtel.com/api/merchants/{Disbursement_Account_Number}/send/bank/gh/{BankCode}";

    /// <summary>
    /// Disbursement status polling uses the disbursement account, unlike invoice status checks
    /// which use the collection account.
    /// </summary>
    public const string SendMoneyStatusCheckUrlTemplate =
        "https://smrsc.hubtel.com/api/merchants/{Disbursement_Account_Number}/transactions/status";

    // -- Inter-Transfer / Balance -------------------------------------------

    /// <summary>Check the balance in the receiving (Collection) wallet.</summary>
    public const string CollectionBalanceUrlTemplate =
        "https://trnf.hubtel.com/api/inter-transfers/{Collection_Account_Number}";

    /// <summary>Check the balance in the sending (Disbursement) wallet.</summary>
    public const string DisbursementBalanceUrlTemplate =
        "https://trnf.hubtel.com/api/inter-transfers/prepaid/{Disbursement_Account_Number}";

    /// <summary>Move funds between Hubtel merchant wallets.</summary>
    public const string BalanceTransferUrlTemplate =
        "https://trnf.hubtel.com/api/inter-transfers/{Collection_Account_Number}";

    /// <summary>
    /// Transfer status sits under a "status" segment ahead of the collection account number, so it
    /// does not share a path with the balance and transfer endpoints.
    /// </summary>
    public const string TransferStatusCheckUrlTemplate =
        "https://trnf.hubtel.com/api/inter-transfers/status/{Collection_Account_Number}";

    // -- URL builders -------------------------------------------------------

    public static string BuildInvoiceUrl(string collectionAccountNumber) =>
        InvoiceUrlTemplate.Replace("{Collection_Account_Number}", Uri.EscapeDataString(collectionAccountNumber));

    /// <summary>
    /// Each builder escapes every placeholder value with Uri.EscapeDataString, so a value
    /// containing "/" or "?" stays inside its own path segment instead of changing the route.
    /// </summary>
    public static string BuildStatusCheckUrl(string collectionAccountNumber) =>
        StatusCheckUrlTemplate.Replace("{Collection_Account_Number}", Uri.EscapeDataString(collectionAccountNumber));

    /// <summary>
    /// Placeholders are replaced one at a time; if a value itself contained a later placeholder's
    /// text, escaping turns its braces into "%7B"/"%7D", so the later Replace cannot match it.
    /// </summary>
    public static string BuildBankVerificationUrl(string collectionAccountNumber, string bankCode, string accountNumber) =>
        BankVerificationUrlTemplate
            .Replace("{Collection_Account_Number}", Uri.EscapeDataString(collectionAccountNumber))
            .Replace("{BankCode}", Uri.EscapeDataString(bankCode))
            .Replace("{AccountNumber}", Uri.EscapeDataString(accountNumber));

    /// <summary>
    /// Only the path is built here; the channel and number go on as a query string, which the
    /// caller appends.
    /// </summary>
    public static string BuildMobileMoneyVerificationUrl(string collectionAccountNumber) =>
        MobileMoneyVerificationUrlTemplate.Replace("{Collection_Account_Number}", Uri.EscapeDataString(collectionAccountNumber));

    public static string BuildSendMoneyUrl(string disbursementAccountNumber) =>
        SendMoneyUrlTemplate.Replace("{Disbursement_Account_Number}", Uri.EscapeDataString(disbursementAccountNumber));

    public static string BuildSendToBankUrl(string disbursementAccountNumber, string bankCode) =>
        SendToBankUrlTemplate
            .Replace("{Disbursement_Account_Number}", Uri.EscapeDataString(disbursementAccountNumber))
            .Replace("{BankCode}", Uri.EscapeDataString(bankCode));

    public static string BuildSendMoneyStatusCheckUrl(string disbursementAccountNumber) =>
        SendMoneyStatusCheckUrlTemplate.Replace("{Disbursement_Account_Number}", Uri.EscapeDataString(disbursementAccountNumber));

    public static string BuildCollectionBalanceUrl(string collectionAccountNumber) =>
        CollectionBalanceUrlTemplate.Replace("{Collection_Account_Number}", Uri.EscapeDataString(collectionAccountNumber));

    public static string BuildDisbursementBalanceUrl(string disbursementAccountNumber) =>
        DisbursementBalanceUrlTemplate.Replace("{Disbursement_Account_Number}", Uri.EscapeDataString(disbursementAccountNumber));

    /// <summary>
    /// BalanceTransferUrlTemplate and CollectionBalanceUrlTemplate resolve to the same address; the
    /// HTTP method the caller uses is what tells them apart.
    /// </summary>
    public static string BuildBalanceTransferUrl(string collectionAccountNumber) =>
        BalanceTransferUrlTemplate.Replace("{Collection_Account_Number}", Uri.EscapeDataString(collectionAccountNumber));

    public static string BuildTransferStatusCheckUrl(string collectionAccountNumber) =>
        TransferStatusCheckUrlTemplate.Replace("{Collection_Account_Number}", Uri.EscapeDataString(collectionAccountNumber));
}
