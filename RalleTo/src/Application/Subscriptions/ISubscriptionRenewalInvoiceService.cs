using RalleTo.Domain.Entities;

namespace RalleTo.Application.Subscriptions;

/// <summary>
/// Renewal invoice issuing for one school.
/// </summary>
public interface ISubscriptionRenewalInvoiceService
{
    /// <summary>
    /// Issues this cycle's subscription renewal invoice, if it isn't already issued (e.g. by a
    /// same-day cancellation or plan switch). The school's committed roster (the greater of
    /// its current student/teacher headcount and its allowance) is captured into the invoice
    /// and its committed headcounts are raised to the new roster; returns null when nothing
    /// needs issuing. For an in-period canceling school, also open-ends its cancellation.
    /// </summary>
    Task<Invoice?> IssueIfNeededAsync(Guid schoolId, CancellationToken cancellationToken = default);
}
