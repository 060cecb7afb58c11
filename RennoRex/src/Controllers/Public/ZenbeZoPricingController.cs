/*
 * Exposes the landing-page routes that price, buy and look up Lite licences, and the routes the
 * desktop app uses to activate and check in. Token-gated routes call HasLandingTokenAsync first
 * and return 401 before touching any service. The service result's Succeeded flag then picks
 * either 200 with Data, or 400 or 404 with the Errors list. Activation and check-in share
 * ToResult, which maps failure codes to 503 or 400.
 */
#nullable enable
using RalleTo.Application.Common;
using RalleTo.Application.LiteLicences;
using RennoRex.RateLimiting;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace RennoRex.Controllers.Public;

// Public Renvovex Lite pricing + checkout + activation + check-in. Pricing, checkout and order routes are protected by the landing-page token (x-landing-page header) rather than by a user session; activation and check-in are rate limited instead.
[ApiController]
[Route("public/renvovex-lite")]
public class ZenbeZoPricingController : ControllerBase
{
    private readonly ILiteLicenceService _licences;
    private readonly ILiteActivationService _activations;
    private readonly IAppInformationService _appInfo;

    public ZenbeZoPricingController(ILiteLicenceService licences, ILiteActivationService activations, IAppInformationService appInfo)
    {
        _licences = licences;
        _activations = activations;
        _appInfo = appInfo;
    }

    // Public, server-computed pricing for the landing page.
    [HttpGet("pricing")]
    public async Task<IActionResult> GetPricing(CancellationToken cancellationToken)
    {
        if (!await HasLandingTokenAsync(cancellationToken))
        {
            return Unauthorized();
        }

        var pricing = await _licences.GetPricingAsync(cancellationToken);
        // Only these three pricing fields are projected into the response.
        return Ok(new { pricing.AnnualPrice, pricing.Currency, pricing.TrialDays });
    }

    [HttpPost("checkout")]
    public async Task<IActionResult> Checkout(InitiateLiteLicenceRequest request, CancellationToken cancellationToken)
    {
        if (!await HasLandingTokenAsync(cancellationToken))
        {
            return Unauthorized();
        }

        var result = await _licences.InitiatePurchaseAsync(request, cancellationToken);
        // A failed purchase start becomes 400, with the service's errors under an errors key.
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("orders/{reference}/verify")]
    public async Task<IActionResult> Verify(string reference, CancellationToken cancellationToken)
    {
        if (!await HasLandingTokenAsync(cancellationToken))
        {
            return Unauthorized();
        }

        // The route's reference is passed unchanged; any failure from verification or issuing
        // becomes 400.
        var result = await _licences.VerifyAndIssueAsync(reference, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpGet("orders/{reference}")]
    public async Task<IActionResult> GetOrder(string reference, CancellationToken cancellationToken)
    {
        if (!await HasLandingTokenAsync(cancellationToken))
        {
            return Unauthorized();
        }

        var result = await _licences.GetStatusAsync(reference, cancellationToken);
        // Every failed lookup is reported as 404, whatever the cause.
        return result.Succeeded ? Ok(result.Data) : NotFound(new { errors = result.Errors });
    }

    [HttpPost("activate")]
    [LiteLicenceRateLimit]
    public async Task<IActionResult> Activate(LiteActivationRequest request, CancellationToken cancellationToken)
    {
        // No landing token is checked here; in this class, LiteLicenceRateLimit is the only guard
        // on activation and check-in.
        var outcome = await _activations.ActivateAsync(request, cancellationToken);
        return ToResult(outcome);
    }

    [HttpPost("check-in")]
    [LiteLicenceRateLimit]
    public async Task<IActionResult> CheckIn(LiteActivationRequest request, CancellationToken cancellationToken)
    {
        // Uses the same request type and result mapping as Activate.
        var outcome = await _activations.CheckInAsync(request, cancellationToken);
        return ToResult(outcome);
    }

    private IActionResult ToResult(LiteActivationOutcome outcome)
    {
        // Only the exact, case-sensitive code "unavailable" maps to 503; any other failure code,
        // such as "Unavailable", becomes 400 with the code and a single-message errors array.
        if (!outcome.Succeeded)
        {
            // "unavailable" is a 503 so the desktop app can tell it apart from a rejected licence or device.
            return outcome.Code == "unavailable"
                ? StatusCode(StatusCodes.Status503ServiceUnavailable, new { code = outcome.Code, errors = new[] { outcome.Message } })
                : BadRequest(new { code = outcome.Code, errors = new[] { outcome.Message } });
        }

        // A success returns Data alone, with no code field.
        return Ok(outcome.Data);
    }

    private async Task<bool> HasLandingTokenAsync(CancellationToken cancellationToken)
    {
        // The stored token is read on every call, so a changed value takes effect on the next
        // request.
        var expectedToken = await _appInfo.GetStringAsync("LandingPageToken", cancellationToken);
        Request.Headers.TryGetValue("x-landing-page", out var headerValue);
        // A blank stored token denies everyone. The comparison is ordinal, so case matters, and a
        // missing header, read as an empty string, never matches a non-blank token.
        return !string.IsNullOrWhiteSpace(expectedToken)
            && string.Equals(headerValue.ToString(), expectedToken, StringComparison.Ordinal);
    }
}
