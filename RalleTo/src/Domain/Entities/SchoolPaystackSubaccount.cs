/*
 * Links one school to a Paystack subaccount. It stores the subaccount code, the bank account it
 * pays into, a percentage charge, an optional contact, verified and active flags, and the actor
 * who added it.
 */
namespace RalleTo.Domain.Entities;

public class SchoolPaystackSubaccount : BaseEntity
{
    public Guid SchoolId { get; set; }
    public School School { get; set; } = null!;
    public required string SubaccountCode { get; set; }
    public required string AccountType { get; set; }
    public required string BankCode { get; set; }
    public required string BankName { get; set; }
    public required string AccountNumber { get; set; }
    public required string AccountName { get; set; }
    public decimal PercentageCharge { get; set; }
    public string? PrimaryContactName { get; set; }
    public string? PrimaryContactEmail { get; set; }
    public bool IsVerified { get; set; }
    /// <summary>
    /// New rows start active, while IsVerified starts false.
    /// </summary>
    public bool IsActive { get; set; } = true;
    public required string AddedBy { get; set; }
}
