/*
 * Contract for creating Invoice entities for schools, school onboarding requests and assessment
 * organisations. Each method takes a provider string and a decimal amountMajor, and the methods
 * differ in what is billed: a subscription with trial days, an onboarding plan, a commission
 * period, AI credits, SMS credits, a seat pack, a plan cycle, or a manual description.
 */
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Invoices;

public interface IInvoiceService
{
    /// <summary>
    /// The only method here without a dueAt; it takes trialDays instead.
    /// </summary>
    Task<Invoice> CreateSubscriptionInvoiceAsync(
        Domain.Entities.School school,
        int trialDays,
        string provider,
        decimal amountMajor,
        string planLabel,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Bills the onboarding request rather than a School entity.
    /// </summary>
    Task<Invoice> CreateOnboardingInvoiceAsync(
        Domain.Entities.SchoolOnboardingRequest onboarding,
        string provider,
        decimal amountMajor,
        string planLabel,
        DateTimeOffset dueAt,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The billed period is given as two DateOnly bounds, periodStart and periodEnd.
    /// </summary>
    Task<Invoice> CreateCommissionInvoiceAsync(
        Domain.Entities.School school,
        string provider,
        decimal amountMajor,
        DateOnly periodStart,
        DateOnly periodEnd,
        DateTimeOffset dueAt,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Assessment invoices take the customer's email, phone and name explicitly, while school
    /// invoices take the School entity.
    /// </summary>
    Task<Invoice> CreateAssessAiInvoiceAsync(
        AssessOrganization organization,
        Guid aiPackId,
        string packName,
        int credits,
        string provider,
        decimal amountMajor,
        string customerEmail,
        string customerPhone,
        string customerName,
        DateTimeOffset dueAt,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Carries a credit count but no pack id, unlike the AI and seat-pack invoices.
    /// </summary>
    Task<Invoice> CreateAssessSmsInvoiceAsync(
        AssessOrganization organization,
        int credits,
        string provider,
        decimal amountMajor,
        string customerEmail,
        string customerPhone,
        string customerName,
        DateTimeOffset dueAt,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Only this method and CreateAssessInvoiceAsync accept a currency, which defaults to GHS.
    /// </summary>
    Task<Invoice> CreateAssessSeatPackInvoiceAsync(
        AssessOrganization organization,
        Guid seatPackId,
        string packName,
        int seats,
        int validityMonths,
        string provider,
        decimal amountMajor,
        string customerEmail,
        string customerPhone,
        string customerName,
        DateTimeOffset dueAt,
        CancellationToken cancellationToken = default,
        string currency = "GHS");

    /// <summary>
    /// The plan is named by id, name and cycle string.
    /// </summary>
    Task<Invoice> CreateAssessInvoiceAsync(
        AssessOrganization organization,
        Guid assessPlanId,
        string planName,
        string cycle,
        string provider,
        decimal amountMajor,
        string customerEmail,
        string customerPhone,
        string customerName,
        DateTimeOffset dueAt,
        CancellationToken cancellationToken = default,
        string currency = "GHS");

    /// <summary>
    /// The bill is described by free text rather than by a plan, pack or period.
    /// </summary>
    Task<Invoice> CreateManualInvoiceAsync(
        Domain.Entities.School school,
        string provider,
        decimal amountMajor,
        string description,
        DateTimeOffset dueAt,
        CancellationToken cancellationToken = default);
}
