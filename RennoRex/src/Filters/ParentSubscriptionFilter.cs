/*
 * Returns 402 with the subscription end date and grace days when the school of the student named
 * by the route's studentId is past its subscription end plus grace. Endpoints marked
 * SkipSubscriptionCheckAttribute, routes without a parseable studentId, and students with no
 * joined school all run the action unchecked.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;

namespace RennoRex.Filters;

public class ParentSubscriptionFilter(IApplicationDbContext db) : IAsyncActionFilter
{
    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        // Endpoint opted out, or no studentId on the route: run the action as-is.
        var skip = context.ActionDescriptor.EndpointMetadata.OfType<SkipSubscriptionCheckAttribute>().Any();
        if (skip || !context.RouteData.Values.TryGetValue("studentId", out var idRaw) ||
            !Guid.TryParse(idRaw?.ToString(), out var studentId))
        {
            await next();
            return;
        }

        // The cast to nullable makes a missing student, or one without a matching school under the
        // inner join, yield null instead of a default date, so the check below is skipped.
        var subsEnds = await db.Students
            .Join(db.Schools, student => student.SchoolId, school => school.Id,
                (student, school) => new { student, school })
            .Where(x => x.student.Id == studentId)
            .Select(x => (DateTimeOffset?)x.school.SubscriptionEndsAt)
            .FirstOrDefaultAsync();

        if (subsEnds is not null)
        {
            var info = context.HttpContext.RequestServices.GetRequiredService<IAppInformationService>();
            var config = context.HttpContext.RequestServices.GetRequiredService<IConfiguration>();
            // Grace days are looked up only when an end date exists, using services resolved from
            // the request.
            var graceDays = await SubscriptionGate.ResolveGraceDaysAsync(info, config);

            if (SubscriptionGate.IsExpired(subsEnds, graceDays))
            {
                context.Result = new ObjectResult(new
                    {
                        message = "subscription_ended",
                        subscriptionEndsAt = subsEnds,
                        graceDays
                    })
                { StatusCode = StatusCodes.Status402PaymentRequired };
                return;
            }
        }

        await next();
    }
}
