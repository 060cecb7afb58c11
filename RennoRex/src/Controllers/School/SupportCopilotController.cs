/*
 * Provides endpoints to list, read, rename and delete the caller's support assistant conversations
 * and to ask a new question, each forwarding to the injected copilot service. Class-level
 * attributes apply a SchoolAdmin role requirement and a feature requirement to every action, and
 * each action then runs the base class's school access check before reaching the service. The
 * caller's user id is read from the NameIdentifier claim and passed with schoolId on every service
 * call, so the service receives both the school and the user it acts for. Failures become 404 when
 * fetching one conversation and 400 elsewhere.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Support;
using RalleTo.Domain.Enums;

namespace RennoRex.Controllers.School;

/// <summary>
/// Support assistant conversations for school admins.
/// </summary>
[Route("school/{schoolId:guid}/support")]
[Authorize(Roles = "SchoolAdmin")]
[RequireFeature(SchoolFeature.AiDrafting)]
public class SupportCopilotController : SchoolScopedControllerBase
{
    private readonly ISupportCopilotService _copilot;

    public SupportCopilotController(ISupportCopilotService copilot)
    {
        _copilot = copilot;
    }

    /// <summary>
    /// The claim is read again on each use; Guid.Parse throws if the claim is missing or is not a
    /// GUID, rather than producing a status code.
    /// </summary>
    private Guid CurrentSchoolUserId => Guid.Parse(User.FindFirstValue(ClaimTypes.NameIdentifier));

    [HttpGet("conversations")]
    public async Task<IActionResult> ListConversations(Guid schoolId, CancellationToken cancellationToken)
    {
        var access = CheckSchoolAccess(schoolId);
        if (access != null) return access;

        var result = await _copilot.ListConversationsAsync(schoolId, CurrentSchoolUserId, cancellationToken);
        return Ok(result);
    }

    [HttpGet("conversations/{conversationId:guid}")]
    public async Task<IActionResult> GetConversation(Guid schoolId, Guid conversationId, CancellationToken cancellationToken)
    {
        var access = CheckSchoolAccess(schoolId);
        if (access != null) return access;

        var result = await _copilot.GetConversationAsync(schoolId, CurrentSchoolUserId, conversationId, cancellationToken);
        // A failed lookup is reported as 404, not 400, with the service's errors in the body.
        return result.Succeeded ? Ok(result.Data) : NotFound(new { errors = result.Errors });
    }

    [HttpPatch("conversations/{conversationId:guid}")]
    public async Task<IActionResult> RenameConversation(Guid schoolId, Guid conversationId, RenameConversationRequest request, CancellationToken cancellationToken)
    {
        var access = CheckSchoolAccess(schoolId);
        if (access != null) return access;

        var result = await _copilot.RenameConversationAsync(schoolId, CurrentSchoolUserId, conversationId, request.Title, cancellationToken);
        return result.Succeeded ? NoContent() : BadRequest(new { errors = result.Errors });
    }

    [HttpDelete("conversations/{conversationId:guid}")]
    public async Task<IActionResult> DeleteConversation(Guid schoolId, Guid conversationId, CancellationToken cancellationToken)
    {
        var access = CheckSchoolAccess(schoolId);
        if (access != null) return access;

        var result = await _copilot.DeleteConversationAsync(schoolId, CurrentSchoolUserId, conversationId, cancellationToken);
        return result.Succeeded ? NoContent() : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("ask")]
    public async Task<IActionResult> Ask(Guid schoolId, AskSupportCopilotRequest request, CancellationToken cancellationToken)
    {
        var access = CheckSchoolAccess(schoolId);
        if (access != null) return access;

        // Ask is the only action here that also passes CurrentActor, from the base class,
        // alongside the user id.
        var result = await _copilot.AskAsync(schoolId, CurrentSchoolUserId, request, CurrentActor, cancellationToken);

        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }
}
