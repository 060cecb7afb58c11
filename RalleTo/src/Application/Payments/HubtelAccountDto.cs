/*
 * Read-only shape of a school's Hubtel account application as returned to callers: school, status,
 * merchant and disbursement accounts, team contacts, submission details and nullable review and
 * rejection fields. It carries no API key or secret.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Payments;

public record HubtelAccountDto
{
    public Guid Id { get; init; }
    public Guid SchoolId { get; init; }
    public string SchoolName { get; init; } = string.Empty;

    public HubtelAccountStatus Status { get; init; }

    public string? MerchantAccount { get; init; }
    public string? DisbursementAccountNumber { get; init; }

    public string HubtelTeamEmail { get; init; } = string.Empty;
    public string HubtelTeamPhone { get; init; } = string.Empty;

    public string SubmittedByActor { get; init; } = string.Empty;
    public DateTimeOffset SubmittedAt { get; init; }

    public string? RejectedReason { get; init; }

    public DateTimeOffset? ReviewedAt { get; init; }
    public string? ReviewedByActor { get; init; }
}
