/*
 * Exposes the signed-in assess user's own account over HTTP: reading and updating it, turning code
 * login on or off, and a two-step email change. Each action passes CurrentUserId from the base
 * class to the account or code-login service. The service result is mapped to a status code, and
 * failures go back as a 400 body shaped { errors }. AllowWhenLocked lets these actions run under
 * whatever locked condition that filter checks.
 */
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Assess;
using RennoRex.Filters;
using RennoRex.RateLimiting;

namespace RennoRex.Controllers.Assess;

[Route("assess/account")]
[AllowWhenLocked]
public class AssessAccountController(IAssessAccountService account, IAssessCodeLoginService codeLogin) : AssessScopedControllerBase
{
    [HttpPut("code-login")]
    [LoginRateLimit]
    public async Task<IActionResult> SetCodeLogin(
        SetAssessCodeLoginRequest request, CancellationToken cancellationToken)
    {
        // Code login can only be changed by supplying the current password. On failure the account
        // is not reloaded.
        var result = await codeLogin.SetEnabledAsync(
            CurrentUserId, request.Enabled, request.CurrentPassword, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        // After a successful change, the whole account is fetched again so the client receives its
        // updated state. A missing account yields 404.
        var dto = await account.GetAsync(CurrentUserId, cancellationToken);
        return dto is null ? NotFound() : Ok(dto);
    }

    [HttpGet]
    public async Task<IActionResult> Get(CancellationToken cancellationToken)
    {
        var dto = await account.GetAsync(CurrentUserId, cancellationToken);
        return dto is null ? NotFound() : Ok(dto);
    }

    [HttpPut]
    public async Task<IActionResult> Update(UpdateAssessAccountRequest request, CancellationToken cancellationToken)
    {
        var result = await account.UpdateAsync(CurrentUserId, request, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("email/request")]
    [LoginRateLimit]
    public async Task<IActionResult> RequestEmailChange(
        RequestAssessEmailChangeRequest request, CancellationToken cancellationToken)
    {
        // First step of the email change. It answers 204 with no body, and the code it leads to is
        // later sent to ConfirmEmailChange.
        var result = await account.RequestEmailChangeAsync(CurrentUserId, request, cancellationToken);
        return result.Succeeded ? NoContent() : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("email/confirm")]
    [LoginRateLimit]
    public async Task<IActionResult> ConfirmEmailChange(
        ConfirmAssessEmailChangeRequest request, CancellationToken cancellationToken)
    {
        // Second step of the email change. Only request.Code is forwarded, and the account data is
        // returned on success.
        var result = await account.ConfirmEmailChangeAsync(CurrentUserId, request.Code, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }
}
