/*
 * Works out an organization's access level from its billing source, subscription status and trial
 * or period end dates. The synchronous Evaluate applies the date rules. The async overloads call
 * it and, only for a Locked result, ask the seat pack ledger whether to return Pack instead.
 * IsPackOnlyAsync uses the async path and reports whether the final level is Pack.
 */
using RalleTo.Application.Assess;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

public readonly record struct AssessAccessInfo(
    AssessAccessLevel State,
    DateTimeOffset? TrialEndsAt,
    DateTimeOffset? PeriodEndsAt,
    DateTimeOffset? GraceEndsAt);

public static class AssessAccessState
{
    public const int TrialDays = 14;
    /// <summary>
    /// Days of continued access after the hard end; it also sets GraceEndsAt.
    /// </summary>
    public const int GraceDays = 3;

    public static AssessAccessInfo Evaluate(AssessOrganization org, DateTimeOffset now) =>
        Evaluate(org.BillingSource, org.SubscriptionStatus, org.TrialEndsAt, org.PeriodEndsAt, now);

    public static async Task<AssessAccessInfo> EvaluateAsync(
        IApplicationDbContext db,
        Guid organizationId,
        AssessBillingSource billingSource,
        AssessSubscriptionStatus status,
        DateTimeOffset? trialEndsAt,
        DateTimeOffset? periodEndsAt,
        DateTimeOffset now,
        CancellationToken cancellationToken)
    {
        var info = Evaluate(billingSource, status, trialEndsAt, periodEndsAt, now);
        // The ledger is queried only when the dates give Locked, so Full and Grace results never
        // touch the database.
        if (info.State == AssessAccessLevel.Locked &&
            await AssessSeatPackLedger.HasActivePackAsync(db, organizationId, cancellationToken))
        {
            return info with { State = AssessAccessLevel.Pack };
        }

        return info;
    }

    public static Task<AssessAccessInfo> EvaluateAsync(
        IApplicationDbContext db,
        AssessOrganization org,
        DateTimeOffset now,
        CancellationToken cancellationToken) =>
        EvaluateAsync(
            db,
            org.Id,
            org.BillingSource,
            org.SubscriptionStatus,
            org.TrialEndsAt,
            org.PeriodEndsAt,
            now,
            cancellationToken);

    public static async Task<bool> IsPackOnlyAsync(
        IApplicationDbContext db,
        AssessOrganization org,
        DateTimeOffset now,
        CancellationToken cancellationToken)
    {
        var access = await EvaluateAsync(db, org, now, cancellationToken);
        return access.State == AssessAccessLevel.Pack;
    }

    public static AssessAccessInfo Evaluate(
        AssessBillingSource billingSource,
        AssessSubscriptionStatus status,
        DateTimeOffset? trialEndsAt,
        DateTimeOffset? periodEndsAt,
        DateTimeOffset now)
    {
        // Enterprise billing ignores all dates and returns Full with no deadlines.
        if (billingSource == AssessBillingSource.SchoolEnterprisePlan)
            return new AssessAccessInfo(AssessAccessLevel.Full, null, null, null);

        // An Active subscription is bound by its period end, and every other status by the trial
        // end.
        var hardEnd = status == AssessSubscriptionStatus.Active ? periodEndsAt : trialEndsAt;

        var info = new AssessAccessInfo(
            AssessAccessLevel.Full,
            trialEndsAt,
            periodEndsAt,
            hardEnd?.AddDays(GraceDays));

        // A missing end date means Full with no deadline, and the end instant itself still counts
        // as Full.
        if (hardEnd is null || now <= hardEnd)
            return info;

        // With hard end T, now at T plus 2 days or exactly T plus 3 days gives Grace, and T plus 4
        // days gives Locked.
        return info with
        {
            State = now <= hardEnd.Value.AddDays(GraceDays)
                ? AssessAccessLevel.Grace
                : AssessAccessLevel.Locked,
        };
    }
}
