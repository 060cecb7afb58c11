namespace RalleTo.Domain.Enums;

/// <summary>
/// Whether a Hubtel disburse channel is a bank rail or a mobile money network.
/// </summary>
public enum HubtelBankChannelType
{
    /// <summary>
    /// Bank is the zero value here, while the recipient kind puts mobile money first.
    /// </summary>
    Bank,
    MobileMoney,
}
