/*
 * Hubtel payment data for schools. Bank channels are listed by name, code and type, and a school
 * can save recipients with their channel and account. Transactions record kind, status, amount,
 * references, destination and the initiating actor, and they can be tied to a payslip line.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

public class HubtelBankChannel : BaseEntity
{
    public required string Name { get; set; }
    public required string BankCode { get; set; }
    public HubtelBankChannelType Type { get; set; }
    public bool IsActive { get; set; } = true;
}

public class HubtelSavedRecipient : BaseEntity
{
    public Guid SchoolId { get; set; }
    public School? School { get; set; }
    public HubtelRecipientKind Kind { get; set; }
    public required string Label { get; set; }
    public required string Channel { get; set; }
    public required string ChannelName { get; set; }
    public required string AccountNumber { get; set; }
    public string? AccountName { get; set; }
    public required string CreatedByActor { get; set; }
}

public class HubtelTransaction : BaseEntity
{
    public Guid SchoolId { get; set; }
    public School? School { get; set; }
    public HubtelTransactionKind Kind { get; set; }
    public HubtelTransactionStatus Status { get; set; }
    public long AmountMinor { get; set; }
    /// <summary>
    /// ClientReference is required while HubtelTransactionId is nullable, so a transaction can be
    /// stored before it has the Hubtel-side id.
    /// </summary>
    public required string ClientReference { get; set; }
    public string? HubtelTransactionId { get; set; }
    public required string Description { get; set; }
    /// <summary>
    /// The mobile money and bank destination fields are all nullable, and nothing here enforces
    /// which set is filled.
    /// </summary>
    public string? MomoNetwork { get; set; }
    public string? RecipientMsisdn { get; set; }
    public string? BankCode { get; set; }
    public string? BankAccountNumber { get; set; }
    public string? RecipientName { get; set; }
    public string? DestinationAccountNumber { get; set; }
    public required string InitiatedByActor { get; set; }
    public string? InitiatedByActorName { get; set; }
    public string? FailureReason { get; set; }
    /// <summary>
    /// Status starts at the enum's zero value, and CompletedAt and FailureReason stay null until
    /// set.
    /// </summary>
    public DateTimeOffset? CompletedAt { get; set; }
    public Guid? PayslipLineId { get; set; }
    public PayslipLine? PayslipLine { get; set; }
}
