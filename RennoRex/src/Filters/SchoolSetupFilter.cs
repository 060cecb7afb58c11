using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.Identity;

namespace RennoRex.Filters;

/// <summary>
/// Returns 410 Gone when a school's staff have not completed the setup
/// wizard, so direct URL access to the app is blocked until setup is done.
/// The client treats 410 as a redirect signal back to
/// /{schoolSlug}/setup/{step}.
///
/// The JWT carries a "setup_complete" claim that short-circuits the DB
/// check. It is populated unconditionally by TokenService at login, and
/// IAuthEpochService.UserEpoch blacklists pre-latch tokens wholesale — so
/// every non-anonymous request either carries the claim or runs the DB
/// check. query-allowlist: DB query, gated by skip filter.
/// </summary>
public class SchoolSetupFilter : IAsyncActionFilter
{
    private readonly IApplicationDbContext _db;
    private readonly IAuthEpochService _epochs;

    public SchoolSetupFilter(IApplicationDbContext db, IAuthEpochService epochs)
    {
        _db = db;
        _epochs = epochs;
    }

    /// <summary>
    /// Skips the gate for tokens already carrying setup_complete, for actions marked
    /// SkipSetupCheck, and for routes without a parseable schoolId guid; none of these touch the
    /// database.
    /// </summary>
    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        var skipSetupCheck = context.ActionDescriptor.EndpointMetadata
            .OfType<SkipSetupCheckAttribute>().Any();

        if (!skipSetupCheck &&
            context.HttpContext.User.FindFirst("setup_complete") == null &&
            context.RouteData.Values.TryGetValue("schoolId", out var schoolIdRaw) &&
            Guid.TryParse(schoolIdRaw?.ToString(), out var schoolId))
        {
            // Only evaluate for the school the token actually belongs to —
            // routes for other schools are rejected downstream by CheckSchoolAccess.
            var tokenSchoolId = context.HttpContext.User.FindFirst("school_id")?.Value;
            // A missing or unparseable school_id claim also falls through to next() here, leaving
            // rejection to CheckSchoolAccess.
            if (Guid.TryParse(tokenSchoolId, out var tokenSchool) && tokenSchool == schoolId)
            {
                // A school counts as set up once at least one term exists; the step checks below
                // run only while none do.
                var hasTerms = await _db.Terms.AnyAsync(t => t.SchoolId == schoolId);

                if (!hasTerms)
                {
                    var step = await ResolveSetupStepAsync(schoolId);
                    // The body carries the step number (1 to 4) so the client can route to
                    // /{schoolSlug}/setup/{step}.
                    context.Result = new ObjectResult(new { step }) { StatusCode = StatusCodes.Status410Gone };
                    return;
                }

                // Terms exist — the school is set up. Latch SetupCompletedAt now
                // so the claim flips true on the user's next login / token refresh.
                await LatchSetupCompleteAsync(schoolId);
            }
        }

        await next();
    }

    /// <summary>
    /// First-write-wins latch via the IS NULL predicate; a genuine flip (affected > 0)
    /// bumps the school epoch so the next JWT carries the claim. Concurrent / retried
    /// requests affect 0 rows, so at most one bump is ever emitted.
    /// </summary>
    private async Task LatchSetupCompleteAsync(Guid schoolId)
    {
        var latched = await _db.Schools
            .Where(s => s.Id == schoolId && s.SetupCompletedAt == null)
            .ExecuteUpdateAsync(setters => setters
                .SetProperty(s => s.SetupCompletedAt, DateTimeOffset.UtcNow));

        if (latched > 0)
        {
            await _epochs.BumpSchoolAsync(schoolId);
        }
    }

    /// <summary>
    /// Checks run in wizard order and return the first missing prerequisite. Example: subjects and
    /// grading exist but no current year gives 3; all three present but no term gives 4.
    /// </summary>
    private async Task<int> ResolveSetupStepAsync(Guid schoolId)
    {
        if (!await _db.Subjects.AnyAsync(s => s.SchoolId == schoolId)) return 1;
        if (!await _db.GradingSystems.AnyAsync(g => g.SchoolId == schoolId)) return 2;
        // The current academic year is the "Add Term" prerequisite — surface
        // its absence so the client can guide the user back to academic-years.
        if (!await _db.AcademicYears.AnyAsync(a => a.SchoolId == schoolId && a.IsCurrent)) return 3;
        return 4;
    }
}
