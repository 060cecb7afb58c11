/*
 * Stops any action with status 428 and a fixed message while the caller's principal holds the
 * two_factor_setup_required claim with value "true". Actions or controllers marked with
 * SkipTwoFactorCheckAttribute are let through regardless of the claim.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace RennoRex.Filters;

public class MandatoryTwoFactorFilter : IAsyncActionFilter
{
    public async Task OnActionExecutionAsync(
        ActionExecutingContext context,
        ActionExecutionDelegate next)
    {
        var skipAttribute = context.ActionDescriptor.EndpointMetadata
            .OfType<SkipTwoFactorCheckAttribute>()
            .Any();

        if (!skipAttribute &&
            context.HttpContext.User.HasClaim("two_factor_setup_required", "true"))
        {
            // Setting Result and returning without calling next short-circuits the pipeline, so
            // the action never runs.
            context.Result = new ObjectResult(new { message = "two_factor_setup_required" })
            {
                StatusCode = 428
            };

            return;
        }

        await next();
    }
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
public sealed class SkipTwoFactorCheckAttribute : Attribute;
