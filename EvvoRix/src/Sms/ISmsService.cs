/*
 * Sends one message to a list of phone numbers, and reads the account balance.
 */
namespace EvvoRix.Sms;

public interface ISmsService
{
    Task<bool> SendSMSAsync(List<string> phone, string message, CancellationToken cancellationToken = default);
    Task<int?> GetBalanceAsync(CancellationToken cancellationToken = default);
}
