using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

/// <summary>
/// The plan a brand-new school starts on.
///
/// Looks for an active, non-custom plan with the legacy code "starter" first, and falls back to the
/// active Trial plan when there is none.
/// </summary>
public static class AssessStartingPlan
{
    /// <summary>The legacy plan code, looked up before the Trial plan.</summary>
    public const string Code = "starter";

    /// <summary>
    /// Returns null when neither a matching "starter" plan nor an active Trial plan exists; callers
    /// must handle a school with no starting plan.
    /// </summary>
    public static async Task<AssessPlan?> FindAsync(IApplicationDbContext db, CancellationToken cancellationToken)
    {
        var plan = await db.AssessPlans.AsNoTracking()
            .FirstOrDefaultAsync(p => p.Code == Code && p.IsActive && p.Kind != AssessPlanKind.Custom, cancellationToken);
        // A matching "starter" plan wins even when an active Trial plan also exists.
        if (plan is not null) return plan;

        return await db.AssessPlans.AsNoTracking()
            .FirstOrDefaultAsync(p => p.Kind == AssessPlanKind.Trial && p.IsActive, cancellationToken);
    }
}
