/*
 * Tracks how many AI calls an organisation may make, drawing on two sources. The monthly plan
 * allowance is recomputed from non-refunded plan usage rows since the first of the current UTC
 * month. The pack balance is a stored counter that is changed directly. StatusAsync derives both
 * figures and ReserveAsync gates on it, recording a usage row that draws on the plan before the
 * pack. RefundAsync marks a row refunded and restores pack balance, and AddCreditsAsync tops up
 * the balance.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;


namespace RalleTo.Application.Assess;

/// <summary>
/// Left is the remaining plan allowance plus the pack balance; Used is capped at Monthly.
/// </summary>
public class AssessAiStatusDto
{
    public bool Enabled { get; init; }
    public bool PackOnly { get; init; }
    public bool Available { get; init; }
    public string? Reason { get; init; }
    public int Monthly { get; init; }
    public int Used { get; init; }
    public int Balance { get; init; }
    public int Left { get; init; }
    public DateTimeOffset ResetsAt { get; init; }
}

public class AssessAiCreditsService : IAssessAiCreditsService
{
    private readonly IApplicationDbContext _db;

    public AssessAiCreditsService(IApplicationDbContext db)
    {
        _db = db;
    }

    /// <summary>Whether a tenant has AI at all - org override first, else the plan.</summary>
    public static bool IsEnabled(AssessOrganization org, AssessPlan? plan)
    {
        // An override of false turns AI off even when the plan includes it; with no override and
        // no plan, AI is off.
        if (org.AiEnabledOverride.HasValue)
            return org.AiEnabledOverride.Value;

        return plan is not null && plan.AiEnabled;
    }

    /// <summary>The monthly allowance - org override first, else the plan.</summary>
    public static int MonthlyCredits(AssessOrganization org, AssessPlan? plan)
    {
        if (org.AiMonthlyCreditsOverride.HasValue)
            return org.AiMonthlyCreditsOverride.Value;

        return plan?.AiMonthlyCredits ?? 0;
    }

    /// <summary>
    /// Any moment maps to the first day of its month at midnight UTC, and ResetsAt is one month
    /// after that.
    /// </summary>
    private static DateTimeOffset MonthStart(DateTimeOffset now) =>
        new(now.Year, now.Month, 1, 0, 0, 0, TimeSpan.Zero);

    public async Task<AssessAiStatusDto> StatusAsync(Guid organizationId, CancellationToken cancellationToken = default)
    {
        var org = await _db.AssessOrganizations.AsNoTracking()
            .Include(o => o.AssessPlan)
            .FirstOrDefaultAsync(o => o.Id == organizationId, cancellationToken);

        var now = DateTimeOffset.UtcNow;
        var start = MonthStart(now);

        // A missing organisation yields zeros and false flags with Reason set, so Available is
        // false.
        if (org is null)
        {
            return new AssessAiStatusDto
            {
                Reason = "Organisation not found.",
                ResetsAt = start.AddMonths(1)
            };
        }

        // Pack-only tenants must not draw on an AI allowance left over from a lapsed
        // plan - the plan is not paid for and AI rides with plans.
        var packOnly = await AssessAccessState.IsPackOnlyAsync(_db, org, now, cancellationToken);

        // The plan's monthly figure is still reported when AI is disabled, but no reservation can
        // proceed.
        var enabled = IsEnabled(org, org.AssessPlan) && !packOnly;
        var monthly = MonthlyCredits(org, org.AssessPlan);

        // Pack-sourced rows are left out, so pack use never eats into the monthly allowance.
        var usedThisMonth = await _db.AssessAiUsages.AsNoTracking()
            .CountAsync(u => u.OrganizationId == organizationId
                          && u.Source == AssessAiCreditSource.Plan
                          && u.RefundedAt == null
                          && u.CreatedAt >= start, cancellationToken);

        // The plan part is floored at zero, e.g. Monthly 50 after an override lowered it, 60 used
        // and a balance of 5 gives max(0, -10) + 5 = 5.
        var left = Math.Max(0, monthly - usedThisMonth) + org.AiCreditBalance;

        string? reason = null;
        // Being disabled takes precedence over running out, so a disabled tenant never sees the
        // exhausted message.
        if (!enabled)
            reason = packOnly
                ? "AI is not available with seat packs alone. Choose a plan under Billing."
                : "AI is not part of your plan.";
        else if (left <= 0)
            reason = "You have used all your AI credits.";

        return new AssessAiStatusDto
        {
            Enabled = enabled,
            PackOnly = packOnly,
            Available = reason is null,
            Reason = reason,
            Monthly = monthly,
            Used = Math.Min(usedThisMonth, monthly),
            Balance = org.AiCreditBalance,
            Left = left,
            ResetsAt = start.AddMonths(1)
        };
    }

    public async Task<Result<Guid>> ReserveAsync(Guid organizationId, Guid? userId, string feature, CancellationToken cancellationToken = default)
    {
        var status = await StatusAsync(organizationId, cancellationToken);
        if (!status.Available)
            return Result<Guid>.Failure(status.Reason ?? "AI is not available.");

        // The plan allowance is drawn first; pack credits only cover what it can't.
        var fromPlan = status.Monthly - status.Used > 0;

        // For example, Monthly 100 with Used 100 leaves nothing from the plan, so one pack credit
        // is taken instead.
        if (!fromPlan)
        {
            // The organisation is tracked here, so the decrement is saved together with the usage
            // row by the single SaveChangesAsync below.
            var org = await _db.AssessOrganizations.FirstAsync(o => o.Id == organizationId, cancellationToken);
            if (org.AiCreditBalance <= 0)
                return Result<Guid>.Failure("You have used all your AI credits.");

            org.AiCreditBalance--;
        }

        // Each reservation records one usage row; its id is returned so the caller can refund it
        // if the AI call fails.
        var usage = new AssessAiUsage
        {
            OrganizationId = organizationId,
            UserId = userId,
            Feature = feature,
            Source = fromPlan ? AssessAiCreditSource.Plan : AssessAiCreditSource.Pack
        };

        _db.AssessAiUsages.Add(usage);
        await _db.SaveChangesAsync(cancellationToken);

        return Result<Guid>.Success(usage.Id);
    }

    public async Task RefundAsync(Guid usageId, CancellationToken cancellationToken = default)
    {
        var usage = await _db.AssessAiUsages.FirstOrDefaultAsync(u => u.Id == usageId, cancellationToken);
        // An unknown id or an already refunded row returns without changes, so repeated refunds do
        // not add credits twice.
        if (usage is null || usage.RefundedAt.HasValue)
            return;

        usage.RefundedAt = DateTimeOffset.UtcNow;

        // Only pack credits need putting back - plan allowance is derived from the
        // usage rows, which now exclude this one.
        if (usage.Source == AssessAiCreditSource.Pack)
        {
            // If the organisation is gone, no balance is restored, but the refund mark is still
            // saved.
            var org = await _db.AssessOrganizations.FirstOrDefaultAsync(o => o.Id == usage.OrganizationId, cancellationToken);
            if (org is not null)
                org.AiCreditBalance += usage.Credits;
        }

        await _db.SaveChangesAsync(cancellationToken);
    }

    public async Task<Result<int>> AddCreditsAsync(Guid organizationId, int credits, CancellationToken cancellationToken = default)
    {
        // Zero or negative amounts are rejected before the organisation is loaded.
        if (credits <= 0)
            return Result<int>.Failure("Add at least one credit.");

        var org = await _db.AssessOrganizations.FirstOrDefaultAsync(o => o.Id == organizationId, cancellationToken);
        if (org is null)
            return Result<int>.Failure("Organisation not found.");

        org.AiCreditBalance += credits;
        org.UpdatedAt = DateTimeOffset.UtcNow;

        await _db.SaveChangesAsync(cancellationToken);

        // The new total balance is returned, not the amount added.
        return Result<int>.Success(org.AiCreditBalance);
    }
}
