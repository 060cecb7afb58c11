/*
 * Exposes a school's inventory issuing endpoints over HTTP and hands every request to the injected
 * dispersal service, adding no business logic of its own. Each action first runs the base class
 * school-access check and returns its denial unchanged when one is produced. The two issuing
 * actions and the personal listing read the caller's id through TryGetUserId. Service results that
 * carry success and errors become 400 with an errors array or 200 with the data, while the listing
 * and search actions return the service result as it comes.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RennoRex.Controllers.School;
using RalleTo.Application.Inventory;
using RalleTo.Domain.Enums;

namespace RennoRex.Controllers.School;

/// <summary>
/// Inventory item issuances from school store. Issue, history, my items, recipients search.
/// </summary>
[Route("school/{schoolId:guid}/inventory/dispersals")]
[RequireFeature(SchoolFeature.InventoryManagement)]
public class InventoryDispersalController(IInventoryDispersalService dispersals) : SchoolScopedControllerBase
{
    /// <summary>Issue one or more item units to a recipient.</summary>
    [HttpPost]
    [HasPermission("inventory.disperse")]
    public async Task<IActionResult> Issue(Guid schoolId, CreateInventoryDispersalRequest request, CancellationToken cancellationToken)
    {
        // Access is checked before anything else so no service call runs for a school the caller
        // is denied; a non-null result is the response to send.
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;
        // The returned flag is ignored, so a missing or non-GUID claim passes a null issuer to the
        // service rather than stopping the request.
        TryGetUserId(out var issuingUserId);
        var result = await dispersals.IssueAsync(schoolId, issuingUserId, request, cancellationToken);
        if (!result.Succeeded) return BadRequest(new { errors = result.Errors });
        return Ok(result.Data);
    }

    /// <summary>List past dispersals.</summary>
    [HttpGet]
    [HasPermission("inventory.view")]
    public async Task<IActionResult> GetHistory(Guid schoolId, [FromQuery] InventoryDispersalHistoryQuery query, CancellationToken cancellationToken)
    {
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;
        var result = await dispersals.GetHistoryAsync(schoolId, query, cancellationToken);
        return Ok(result);
    }

    /// <summary>Summary of dispersals by item.</summary>
    [HttpGet("summary")]
    [HasPermission("inventory.view")]
    public async Task<IActionResult> GetSummary(Guid schoolId, [FromQuery] InventoryDispersalSummaryQuery query, CancellationToken cancellationToken)
    {
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;
        var result = await dispersals.GetSummaryAsync(schoolId, query, cancellationToken);
        return Ok(result);
    }

    /// <summary>"My items" – current user's dispersal records.</summary>
    [HttpGet("mine")]
    [Authorize]
    public async Task<IActionResult> GetMine(Guid schoolId, [FromQuery] MyInventoryDispersalQuery query, CancellationToken cancellationToken)
    {
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;
        // Unlike the issuing actions, a caller without a parsable user id gets 403 here; a true
        // return guarantees the id has a value, which is what makes the null-forgiving Value
        // access hold.
        if (!TryGetUserId(out var userId)) return Forbid();
        var result = await dispersals.GetMineAsync(schoolId, userId!.Value, query, cancellationToken);
        if (!result.Succeeded) return BadRequest(new { errors = result.Errors });
        return Ok(result.Data);
    }

    /// <summary>Search recipients for dispersal by type and search query.</summary>
    [HttpGet("recipients")]
    [HasPermission("inventory.disperse")]
    public async Task<IActionResult> SearchRecipients(Guid schoolId, [FromQuery] InventoryDispersalRecipientType type, [FromQuery] string? search, CancellationToken cancellationToken)
    {
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;
        // search may be null or blank; it is passed on unchanged and that case is left to the
        // service.
        var result = await dispersals.SearchRecipientsAsync(schoolId, type, search, cancellationToken);
        return Ok(result);
    }

    /// <summary>List candidates for batch issuance by recipient type, optionally for a class room.</summary>
    [HttpGet("batch-candidates")]
    [HasPermission("inventory.disperse")]
    public async Task<IActionResult> GetBatchCandidates(Guid schoolId, [FromQuery] InventoryDispersalRecipientType type, [FromQuery] Guid? classRoomId, CancellationToken cancellationToken)
    {
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;
        // classRoomId is optional and null is forwarded as it is.
        var result = await dispersals.GetBatchCandidatesAsync(schoolId, type, classRoomId, cancellationToken);
        return Ok(result);
    }

    /// <summary>Issue items to multiple recipients in one batch.</summary>
    [HttpPost("batch")]
    [HasPermission("inventory.disperse")]
    public async Task<IActionResult> IssueBatch(Guid schoolId, CreateBatchInventoryDispersalRequest request, CancellationToken cancellationToken)
    {
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;
        // As in Issue, a missing or unparsable id claim leaves issuingUserId null and the batch
        // still goes to the service.
        TryGetUserId(out var issuingUserId);
        var result = await dispersals.IssueBatchAsync(schoolId, issuingUserId, request, cancellationToken);
        if (!result.Succeeded) return BadRequest(new { errors = result.Errors });
        return Ok(result.Data);
    }

    /// <summary>
    /// Reads the NameIdentifier claim and parses it as a GUID; a claim of "abc", or no claim at
    /// all, yields null and false, while a valid GUID string yields that value and true.
    /// </summary>
    private bool TryGetUserId(out Guid? userId)
    {
        var raw = User.FindFirstValue(ClaimTypes.NameIdentifier);
        userId = Guid.TryParse(raw, out var id) ? id : null;
        return userId.HasValue;
    }
}
