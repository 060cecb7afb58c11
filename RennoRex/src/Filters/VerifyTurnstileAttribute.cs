using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using EvvoRix.Turnstile;

namespace RennoRex.Filters;

/// <summary>
/// Verifies the Turnstile token carried by the action's request model (its
/// TurnstileToken property), passing the <c>X-Turnstile-Bypass</c> header and
/// the client IP to the verifier. Rejects with 400 when verification fails.
/// </summary>
public sealed class VerifyTurnstileAttribute : Attribute, IAsyncActionFilter
{
    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        string? token = null;
        // The first argument that exposes a TurnstileToken property wins, even if its value is
        // null or not a string.
        foreach (var argument in context.ActionArguments.Values)
        {
            var property = argument?.GetType().GetProperty("TurnstileToken");
            if (property != null)
            {
                token = property.GetValue(argument) as string;
                break;
            }
        }

        // Verification always runs, including with a null token; the verifier decides the outcome,
        // taking the bypass header into account.
        var verifier = context.HttpContext.RequestServices.GetRequiredService<ITurnstileVerificationService>();

        var bypass = context.HttpContext.Request.Headers["X-Turnstile-Bypass"].FirstOrDefault();
        // This is the direct peer address, which is a proxy's address unless forwarded headers
        // have been applied earlier in the pipeline.
        var remoteIp = context.HttpContext.Connection.RemoteIpAddress?.ToString();

        var ok = await verifier.VerifyAsync(token, remoteIp, bypass, context.HttpContext.RequestAborted);
        if (!ok)
        {
            // The error uses the same ValidationProblemDetails shape as ValidationFilter, so
            // clients handle both failures alike.
            context.ModelState.AddModelError("TurnstileToken", "Please complete the security check and try again.");
            context.Result = new BadRequestObjectResult(new ValidationProblemDetails(context.ModelState));
            return;
        }

        await next();
    }
}
