/*
 * Lets a school admin change the admin contact through a series of endpoints. The current password
 * requests a code for the old contact, and that code is then verified. Next, the password, a new
 * email or phone and an authorization token request a code for the new contact, and that code is
 * confirmed. A status endpoint rounds out the set. Each action runs the school access check first,
 * returning any denial unchanged. It then hands the contact service the caller's full principal
 * rather than a user id, along with the school id.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Schools;

namespace RennoRex.Controllers.School;

[Route("school/{schoolId:guid}/admin-contact")]
[Authorize(Roles = "SchoolAdmin")]
public class SchoolAdminContactController : SchoolScopedControllerBase
{
    private readonly ISchoolAdminContactService _service;

    public SchoolAdminContactController(ISchoolAdminContactService service)
    {
        _service = service;
    }

    [HttpGet]
    public async Task<IActionResult> GetStatus(Guid schoolId, CancellationToken cancellationToken)
    {
        var deny = CheckSchoolAccess(schoolId);
        if (deny != null) return deny;
        var result = await _service.GetStatusAsync(User, schoolId, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("old-contact/request-code")]
    public async Task<IActionResult> RequestOldContactCode(Guid schoolId, [FromBody] RequestAdminContactOldCodeRequest request, CancellationToken cancellationToken)
    {
        var deny = CheckSchoolAccess(schoolId);
        if (deny != null) return deny;
        var result = await _service.RequestOldContactCodeAsync(User, schoolId, request.CurrentPassword, cancellationToken);
        return result.Succeeded ? Ok() : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("old-contact/verify")]
    public async Task<IActionResult> VerifyOldContactCode(Guid schoolId, [FromBody] VerifyAdminContactOldCodeRequest request, CancellationToken cancellationToken)
    {
        var deny = CheckSchoolAccess(schoolId);
        if (deny != null) return deny;
        var result = await _service.VerifyOldContactCodeAsync(User, schoolId, request.Code, cancellationToken);
        // Unlike the request and confirm steps, which answer with an empty 200, verification
        // returns the service's data on success.
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("request-code")]
    public async Task<IActionResult> RequestNewContactCode(Guid schoolId, [FromBody] RequestAdminContactNewCodeRequest request, CancellationToken cancellationToken)
    {
        var deny = CheckSchoolAccess(schoolId);
        if (deny != null) return deny;
        var result = await _service.RequestNewContactCodeAsync(
            User, schoolId, request.CurrentPassword, request.NewEmail, request.NewPhone, request.AuthorizationToken, cancellationToken);
        return result.Succeeded ? Ok() : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("confirm")]
    public async Task<IActionResult> ConfirmNewContactCode(Guid schoolId, [FromBody] ConfirmAdminContactNewCodeRequest request, CancellationToken cancellationToken)
    {
        var deny = CheckSchoolAccess(schoolId);
        if (deny != null) return deny;
        var result = await _service.ConfirmNewContactCodeAsync(User, schoolId, request.Code, cancellationToken);
        return result.Succeeded ? Ok() : BadRequest(new { errors = result.Errors });
    }
}
