using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using RalleTo.Application.Assess;

namespace RennoRex.Filters;

/// <summary>
/// Drops the cached public booking page after any successful assess mutation, so a
/// host's own writes are visible immediately. GETs are left alone.
/// </summary>
public sealed class InvalidatePublicBookingPageFilter(IAssessBookingService bookings) : IAsyncActionFilter
{
    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        // The action runs first so its outcome can be inspected; invalidation only follows a
        // finished write.
        var result = await next();

        bool isMutation = !HttpMethods.IsGet(context.HttpContext.Request.Method);
        // A null status code counts as success, as does any 2xx; results without a status code and
        // callers without an organization claim skip invalidation.
        if (isMutation && result.Exception is null
            && result.Result is IStatusCodeActionResult { StatusCode: null or (>= 200 and < 300) }
            && Guid.TryParse(context.HttpContext.User.FindFirstValue("assess_organization_id"), out var orgId))
        {
            await bookings.InvalidatePublicAsync(orgId, context.HttpContext.RequestAborted);
        }
    }
}
