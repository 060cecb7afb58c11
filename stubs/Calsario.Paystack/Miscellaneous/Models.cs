// Stand-in for the Calsario.Paystack client library: bank-list query and bank model.
namespace Calsario.Paystack.Miscellaneous.Models;

public sealed class BankListOptions
{
    public string? Country { get; init; }
    public string? Currency { get; init; }

    /// <summary>"ghipss", "mobile_money", ...</summary>
    public string? Type { get; init; }
    public int? PerPage { get; init; }
}

public sealed class Bank
{
    public string? Name { get; init; }
    public string? Slug { get; init; }
    public string? Code { get; init; }
    public string? Currency { get; init; }
    public bool? Active { get; init; }
}
