/*
 * Lets anonymous callers verify a certificate either by a token in the path or by a number in the
 * query string. Both routes are rate limited and return the service's answer as 200.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Certificates;
using RennoRex.RateLimiting;

namespace RennoRex.Controllers.Public;

[ApiController]
[Route("public/certificates")]
[AllowAnonymous]
public class CertificateVerifyController : ControllerBase
{
    private readonly ICertificateVerificationService _verification;

    public CertificateVerifyController(ICertificateVerificationService verification)
    {
        _verification = verification;
    }

    [HttpGet("verify/{token}")]
    [AssessPublicResultRateLimit]
    public async Task<IActionResult> VerifyByToken(string token, CancellationToken cancellationToken)
    {
        var data = await _verification.VerifyByTokenAsync(token, cancellationToken);
        return Ok(data);
    }

    [HttpGet("verify")]
    [AssessPublicResultRateLimit]
    public async Task<IActionResult> VerifyByNumber([FromQuery] string number, CancellationToken cancellationToken)
    {
        // A missing number becomes an empty string, so the request never fails here for lack of
        // the parameter; the service decides what an empty number yields.
        var data = await _verification.VerifyByNumberAsync(number ?? string.Empty, cancellationToken);
        return Ok(data);
    }
}
