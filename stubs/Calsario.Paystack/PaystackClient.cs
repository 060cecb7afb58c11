// Stand-in for the Calsario.Paystack client library: the client and its API groups, each
// a thin typed call on Paystack's REST paths over one HttpClient.
using Calsario.Paystack.Miscellaneous;
using Calsario.Paystack.Subaccounts;
using Calsario.Paystack.Transactions;
using Calsario.Paystack.Transfers;
using Calsario.Paystack.Verification;

namespace Calsario.Paystack;

public interface IPaystackClient
{
    TransactionsApi Transactions { get; }
    TransfersApi Transfers { get; }
    TransferRecipientsApi TransferRecipients { get; }
    TransferControlApi TransferControl { get; }
    SubaccountsApi Subaccounts { get; }
    VerificationApi Verification { get; }
    MiscellaneousApi Miscellaneous { get; }
}

public sealed class PaystackClient : IPaystackClient
{
    public PaystackClient(HttpClient httpClient)
    {
        var api = new PaystackApi(httpClient);
        Transactions = new TransactionsApi(api);
        Transfers = new TransfersApi(api);
        TransferRecipients = new TransferRecipientsApi(api);
        TransferControl = new TransferControlApi(api);
        Subaccounts = new SubaccountsApi(api);
        Verification = new VerificationApi(api);
        Miscellaneous = new MiscellaneousApi(api);
    }

    public TransactionsApi Transactions { get; }
    public TransfersApi Transfers { get; }
    public TransferRecipientsApi TransferRecipients { get; }
    public TransferControlApi TransferControl { get; }
    public SubaccountsApi Subaccounts { get; }
    public VerificationApi Verification { get; }
    public MiscellaneousApi Miscellaneous { get; }
}
