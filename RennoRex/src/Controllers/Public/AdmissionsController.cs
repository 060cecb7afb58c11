/*
 * Exposes a school's public admissions flow under a slug in the route. Anonymous callers read the
 * form info, start a payment, poll that payment's status by reference, then submit the
 * application. Each action passes the slug and any request body to the admission service. It then
 * maps the service's success flag to an HTTP status, returning Data on success and wrapping Errors
 * in an object otherwise.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Admissions;
using RennoRex.RateLimiting;

namespace RennoRex.Controllers.Public;

[ApiController]
[Route("public/{slug}/admissions")]
public class AdmissionsController : ControllerBase
{
    private readonly IAdmissionService _admissions;

    public AdmissionsController(IAdmissionService admissions)
    {
        _admissions = admissions;
    }

    [HttpGet("info")]
    [AllowAnonymous]
    public async Task<IActionResult> GetInfo(
        string slug,
        CancellationToken cancellationToken)
    {
        var result = await _admissions.GetFormInfoAsync(slug, cancellationToken);
        // A failed lookup is reported as 404 with the service's error list, not as 400.
        return result.Succeeded ? Ok(result.Data) : NotFound(new { result.Errors });
    }

    /// <summary>
    /// Payment initiation and submission carry the admissions rate-limit attribute; the two read
    /// endpoints do not.
    /// </summary>
    [HttpPost("payment")]
    [AllowAnonymous]
    [AdmissionsRateLimit]
    public async Task<IActionResult> InitiatePayment(
        string slug,
        [FromBody] InitiateAdmissionPaymentRequest request,
        CancellationToken cancellationToken)
    {
        var result = await _admissions.InitiatePaymentAsync(slug, request, cancellationToken);
        return result.Succeeded
            ? Ok(result.Data)
            : BadRequest(new { result.Errors });
    }

    [HttpGet("payment/{reference}/status")]
    [AllowAnonymous]
    public async Task<IActionResult> GetPaymentStatus(
        string slug,
        string reference,
        CancellationToken cancellationToken)
    {
        var result = await _admissions.GetPaymentStatusAsync(slug, reference, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : NotFound(new { result.Errors });
    }

    [HttpPost]
    [AllowAnonymous]
    [AdmissionsRateLimit]
    public async Task<IActionResult> Submit(
        string slug,
        [FromBody] SubmitAdmissionApplicationRequest request,
        CancellationToken cancellationToken)
    {
        var result = await _admissions.SubmitAsync(slug, request, cancellationToken);
        // Submission failures come back as 400 with the errors, unlike the read endpoints, which
        // answer 404.
        return result.Succeeded
            ? Ok(result.Data)
            : BadRequest(new { result.Errors });
    }
}
