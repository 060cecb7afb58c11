using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Assess;
using RalleTo.Application.Common;

namespace RennoRex.Filters;

/// <summary>
/// 402 when an assess organization's trial / activation has gone past, unless the
/// action is marked [AllowWhenLocked] (the org can still browse + retry paying). The
/// org comes from the JWT claim on its own token; users without one and
/// actions without the attribute pass straight through.
/// </summary>
public sealed class AssessSubscriptionFilter(IApplicationDbContext db) : IAsyncActionFilter
{
    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        // The opt-out is tested before the claim, so marked actions never cost a database read; a
        // missing or unparsable organization claim also runs the action unchecked.
        if (context.ActionDescriptor.EndpointMetadata.OfType<AllowWhenLockedAttribute>().Any()
            || !Guid.TryParse(context.HttpContext.User.FindFirstValue("assess_organization_id"), out var orgId))
        {
            await next();
            return;
        }

        var org = await db.AssessOrganizations.AsNoTracking()
            .Where(o => o.Id == orgId)
            .Select(o => new { o.BillingSource, o.SubscriptionStatus, o.TrialEndsAt, o.PeriodEndsAt })
            .FirstOrDefaultAsync(context.HttpContext.RequestAborted);

        // An organization id with no matching row is let through rather than locked.
        if (org is not null)
        {
            var access = await AssessAccessState.EvaluateAsync(
                db, orgId, org.BillingSource, org.SubscriptionStatus, org.TrialEndsAt, org.PeriodEndsAt,
                DateTimeOffset.UtcNow, context.HttpContext.RequestAborted);
            // Only the Locked level blocks; every other access level runs the action.
            if (access.State == AssessAccessLevel.Locked)
            {
                context.Result = new ObjectResult(new ApiResponse<string[]>(["Your trial or plan has ended. Choose a plan under Billing to continue."]))
                {
                    StatusCode = StatusCodes.Status402PaymentRequired,
                };
                // Returning without calling next is what stops the action; the 402 result is
                // written instead.
                return;
            }
        }

        await next();
    }
}
