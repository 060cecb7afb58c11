using System;

namespace RalleTo.Application.Payments;

/// <summary>Read-only projection of a <see cref="RalleTo.Domain.Payments.HubtelTransactionLog"/>
/// row for the admin table. Collapses the per-kind columns (Disbursement-only recipient
/// fields, Receive-only client reference) into a flat shape the frontend can render with a
/// single column list — the discriminator is <see cref="Kind"/>.</summary>
public record HubtelTransactionDto
{
    public Guid Id { get; init; }
    /// <summary>
    /// Discriminator for the flat shape; the per-kind fields below are empty or null when they do
    /// not apply to this kind.
    /// </summary>
    public string Kind { get; init; } = string.Empty;
    public string Status { get; init; } = string.Empty;
    public decimal AmountMajor { get; init; }

    /// <summary>Our merchant-side key — receive-money transactions only.</summary>
    public string ClientReference { get; init; } = string.Empty;

    /// <summary>Hubtel-side transaction id. Both kinds.</summary>
    public string? HubtelTransactionId { get; init; }

    public string Description { get; init; } = string.Empty;

    /// <summary>
    /// Disbursement-only recipient fields; null on receive-money rows.
    /// </summary>
    public string? MomoNetwork { get; init; }
    public string? RecipientMsisdn { get; init; }
    public string? BankCode { get; init; }
    public string? BankAccountNumber { get; init; }
    public string? RecipientName { get; init; }
    public string? DestinationAccountNumber { get; init; }

    /// <summary>Who our system attributes this transaction to.</summary>
    public string InitiatedByActor { get; init; } = string.Empty;
    /// <summary>
    /// Optional display name alongside the actor, which is never null.
    /// </summary>
    public string? InitiatedByActorName { get; init; }
    public string? FailureReason { get; init; }

    public DateTimeOffset CreatedAt { get; init; }
    /// <summary>
    /// Null while the transaction has not completed.
    /// </summary>
    public DateTimeOffset? CompletedAt { get; init; }
    public Guid? PayslipLineId { get; init; }
}
