using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Assess;

// ---- Step-up actions ----

public enum AssessStepUpAction { Withdrawal, PayoutAccount }

// ---- Account profile ----

/// <summary>Profile self-service: the account details, and changing the email.</summary>
public interface IAssessAccountService
{
    /// <summary>
    /// Returns a plain DTO, not a Result.
    /// </summary>
    Task<AssessAccountDto> GetAsync(Guid userId, CancellationToken cancellationToken = default);
    Task<Result<AssessAccountDto>> UpdateAsync(Guid userId, UpdateAssessAccountRequest request, CancellationToken cancellationToken = default);
    Task<Result> RequestEmailChangeAsync(Guid userId, RequestAssessEmailChangeRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Second step of the email change; the code comes from the request step.
    /// </summary>
    Task<Result<AssessAccountDto>> ConfirmEmailChangeAsync(Guid userId, string code, CancellationToken cancellationToken = default);
}

// ---- AI pack billing ----

/// <summary>Client-visible AI billing state: the prepaid pack purchase/balance view.</summary>
public interface IAssessAiBillingService
{
    /// <summary>
    /// Scoped by organisation, not by school.
    /// </summary>
    Task<AssessAiBillingDto> GetAsync(Guid organizationId, CancellationToken cancellationToken = default);
    /// <summary>"Pay now": issues an AI-pack invoice.</summary>
    Task<Result<AssessInvoiceDto>> BuyAsync(Guid organizationId, Guid packId, CancellationToken cancellationToken = default);
}

// ---- Subscription management ----

public interface IAssessBillingService
{
    Task<AssessBillingDto> GetAsync(Guid organizationId, CancellationToken cancellationToken = default);
    /// <summary>
    /// The ai flag picks AI-pack invoices instead of subscription invoices.
    /// </summary>
    Task<AssessInvoiceHistoryDto> InvoicesAsync(Guid organizationId, bool ai, int page, int pageSize, CancellationToken cancellationToken = default);
    /// <summary>Buy, renew or change plan by issuing an invoice.</summary>
    Task<Result<AssessInvoiceDto>> SubscribeAsync(Guid organizationId, string planCode, string? cycle, CancellationToken cancellationToken = default);

    /// <summary>Issues a subscription invoice for the plan and cycle.</summary>
    Task<Result<AssessInvoiceDto>> IssueInvoiceAsync(AssessOrganization organization, AssessPlan plan, string cycle,
        decimal? amountOverrideMajor, bool activatesOnPayment, CancellationToken cancellationToken = default,
        DateTimeOffset? dueAt = null, DateTimeOffset? renewsFrom = null, string? currencyOverride = null);

    /// <summary>Issues the next renewal invoice when one is needed.</summary>
    Task<AssessInvoiceDto?> IssueRenewalIfNeededAsync(Guid organizationId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Only turns auto-renew on or off; the renewal invoice itself is issued by
    /// IssueRenewalIfNeededAsync.
    /// </summary>
    Task<Result> SetAutoRenewAsync(Guid organizationId, bool enabled, CancellationToken cancellationToken = default);

    /// <summary>Runs the activation that a paid invoice triggers.</summary>
    Task<Result> ActivateFromInvoiceAsync(Guid invoiceId, CancellationToken cancellationToken = default);
}
