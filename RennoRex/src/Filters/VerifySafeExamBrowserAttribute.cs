using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using RalleTo.Application.Assess;

namespace RennoRex.Filters;

/// <summary>
/// Enforces the Safe Exam Browser config-key verification on a delivery/submit
/// endpoint when the sitting demands SEB. Opportunistic — the client always
/// sends the <c>X-SafeExamBrowser-ConfigKeyHash</c> header; this filter
/// decides whether to act on it. Apply only with the attempt-token redeem and
/// submit endpoints.
/// </summary>
public sealed class VerifySafeExamBrowserAttribute : Attribute, IAsyncActionFilter
{
    private const string Header = "X-SafeExamBrowser-ConfigKeyHash";

    // The attempt token used when the route does not name the sitting.
    // A missing header yields "" and verifies tokenless.
    private const string TokenHeader = "X-Attempt-Token";

    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        var http = context.HttpContext;
        var sebService = http.RequestServices.GetRequiredService<IAssessSebService>();
        var config = http.RequestServices.GetRequiredService<Microsoft.Extensions.Configuration.IConfiguration>();

        // The SHA-256 is over exactly the request URL the client saw:
        // the configured API base URL joined with this request's path and query
        // string. Built from config rather than Request.Scheme/Host so an
        // upstream proxy rewriting the Host header can't shift it.
        var requestUrl = (config["App:ApiBaseUrl"] ?? "https://api.example").TrimEnd('/')
            + http.Request.Path + http.Request.QueryString;
        // May be null when the header is absent; the service decides whether that fails.
        var hash = http.Request.Headers[Header].FirstOrDefault();

        // The sitting is resolved from the route when the URL names it (short id,
        // or organisation + sitting); otherwise from the attempt token.
        var routeValues = context.RouteData.Values;
        SebDecision? decision;
        // Route values are tried in priority order: shortId, then organisation with sitting, then
        // the token. A route with only one of organisation or sitting falls to the token branch.
        if (routeValues.TryGetValue("shortId", out var shortId) && shortId is string shortIdValue)
        {
            decision = await sebService.ByRouteAsync(
                new SitRef(null, null, shortIdValue), requestUrl, hash, http.RequestAborted);
        }
        else if (routeValues.TryGetValue("organisation", out var org)
                 && org is string orgValue
                 && routeValues.TryGetValue("sitting", out var sitting)
                 && sitting is string sittingValue)
        {
            decision = await sebService.ByRouteAsync(
                new SitRef(orgValue, sittingValue, null), requestUrl, hash, http.RequestAborted);
        }
        else
        {
            decision = await sebService.ByTokenAsync(
                http.Request.Headers[TokenHeader].FirstOrDefault() ?? string.Empty,
                requestUrl, hash, http.RequestAborted);
        }

        // null = the sit has no SEB configuration or no attempt is in flight.
        if (decision is { Required: true, Verified: false })
        {
            context.Result = new ObjectResult(new { errors = new[] { "This exam must be taken in Safe Exam Browser." } })
            {
                StatusCode = 403
            };
            return;
        }

        await next();
    }
}
