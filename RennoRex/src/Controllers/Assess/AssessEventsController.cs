/*
 * Staff-facing management of events in the current organisation, covering editing and publishing,
 * door codes, registrations with spreadsheet import, and admission at the door. Reads need
 * assess.view from the class attribute, and most writes also need assess.author. Door-pass, admit
 * and undo carry no extra attribute, so view permission is enough for them. Service results become
 * 200 with data and 204 for delete, cancel-registration and resend. A missing event, template or
 * registration list gives 404, and other failures give 400.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Assess;
using RalleTo.Application.Common;

namespace RennoRex.Controllers.Assess;

[Route("assess/events")]
[HasPermission("assess.view")]
public class AssessEventsController : AssessScopedControllerBase
{
    private readonly IAssessEventService _events;

    public AssessEventsController(IAssessEventService events) => _events = events;

    /// <summary>
    /// Taken from the standard name claim; a caller without one is recorded as "Staff" in admit and
    /// undo.
    /// </summary>
    private string CurrentUserName =>
        User.FindFirstValue("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name") ?? "Staff";

    [HttpGet]
    public async Task<IActionResult> List(CancellationToken cancellationToken)
    {
        var events = await _events.ListAsync(CurrentOrganizationId, cancellationToken);
        return Ok(events);
    }

    [HttpGet("{id:guid}")]
    public async Task<IActionResult> Get(Guid id, CancellationToken cancellationToken)
    {
        var dto = await _events.GetAsync(CurrentOrganizationId, id, cancellationToken);
        // A null DTO means the service found no event, answered with 404.
        return dto is null ? NotFound() : Ok(dto);
    }

    /// <summary>
    /// Create and Duplicate pass the current user id to the service; Update, Publish and the other
    /// event writes pass only the organisation and event ids.
    /// </summary>
    [HttpPost]
    [HasPermission("assess.author")]
    public async Task<IActionResult> Create(SaveAssessEventRequest request, CancellationToken cancellationToken)
        => Respond(await _events.CreateAsync(CurrentOrganizationId, CurrentUserId, request, cancellationToken));

    [HttpPut("{id:guid}")]
    [HasPermission("assess.author")]
    public async Task<IActionResult> Update(Guid id, SaveAssessEventRequest request, CancellationToken cancellationToken)
        => Respond(await _events.UpdateAsync(CurrentOrganizationId, id, request, cancellationToken));

    [HttpPost("{id:guid}/duplicate")]
    [HasPermission("assess.author")]
    public async Task<IActionResult> Duplicate(Guid id, CancellationToken cancellationToken)
        => Respond(await _events.DuplicateAsync(CurrentOrganizationId, CurrentUserId, id, cancellationToken));

    [HttpPost("{id:guid}/publish")]
    [HasPermission("assess.author")]
    public async Task<IActionResult> Publish(Guid id, CancellationToken cancellationToken)
        => Respond(await _events.PublishAsync(CurrentOrganizationId, id, cancellationToken));

    [HttpPost("{id:guid}/unpublish")]
    [HasPermission("assess.author")]
    public async Task<IActionResult> Unpublish(Guid id, CancellationToken cancellationToken)
        => Respond(await _events.UnpublishAsync(CurrentOrganizationId, id, cancellationToken));

    [HttpPost("{id:guid}/cancel")]
    [HasPermission("assess.author")]
    public async Task<IActionResult> Cancel(Guid id, CancellationToken cancellationToken)
        => Respond(await _events.CancelAsync(CurrentOrganizationId, id, cancellationToken));

    [HttpDelete("{id:guid}")]
    [HasPermission("assess.author")]
    public async Task<IActionResult> Delete(Guid id, CancellationToken cancellationToken)
    {
        var result = await _events.DeleteAsync(CurrentOrganizationId, id, cancellationToken);
        return result.Succeeded ? NoContent() : BadRequest(new { errors = result.Errors });
    }

    /// <summary>
    /// The new door code comes back wrapped as { code } rather than as a bare value.
    /// </summary>
    [HttpPost("{id:guid}/door/rotate")]
    [HasPermission("assess.author")]
    public async Task<IActionResult> RotateDoor(Guid id, CancellationToken cancellationToken)
    {
        var result = await _events.RotateDoorAsync(CurrentOrganizationId, id, cancellationToken);
        return result.Succeeded ? Ok(new { code = result.Data }) : BadRequest(new { errors = result.Errors });
    }

    /// <summary>
    /// Unlike door rotation, this read needs only view permission.
    /// </summary>
    [HttpGet("{id:guid}/door-pass")]
    public async Task<IActionResult> DoorPass(Guid id, CancellationToken cancellationToken)
        => Respond(await _events.StaffDoorPassAsync(CurrentOrganizationId, id, cancellationToken));

    [HttpGet("{id:guid}/registrations")]
    public async Task<IActionResult> Registrations(Guid id, CancellationToken cancellationToken)
    {
        var result = await _events.RegistrationsAsync(CurrentOrganizationId, id, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : NotFound(new { errors = result.Errors });
    }

    [HttpPost("{id:guid}/registrations")]
    [HasPermission("assess.author")]
    public async Task<IActionResult> AddRegistration(Guid id, AddAssessRegistrationRequest request, CancellationToken cancellationToken)
        => Respond(await _events.AddRegistrationAsync(CurrentOrganizationId, id, request, cancellationToken));

    [HttpGet("{id:guid}/registrations/import-template")]
    [HasPermission("assess.author")]
    public async Task<IActionResult> GuestTemplate(Guid id, CancellationToken cancellationToken)
    {
        // On success the template content is sent as an .xlsx download named guests-template.xlsx.
        var result = await _events.GuestTemplateAsync(CurrentOrganizationId, id, cancellationToken);
        return result.Succeeded
            ? File(result.Data!, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "guests-template.xlsx")
            : NotFound(new { errors = result.Errors });
    }

    /// <summary>
    /// The request limit is 4096 bytes above the 2_097_152-byte file cap checked below, so a file
    /// just under the cap still fits inside the whole multipart request.
    /// </summary>
    [HttpPost("{id:guid}/registrations/import")]
    [HasPermission("assess.author")]
    [RequestSizeLimit(2_101_248)]
    public async Task<IActionResult> ImportGuests(
        Guid id, IFormFile file, [FromQuery] bool commit = false, [FromQuery] bool sendTickets = true,
        CancellationToken cancellationToken = default)
    {
        // Rejects a missing or empty file, one over 2_097_152 bytes, or a name not ending in .xlsx
        // in any letter case. For example, a 3 MB file or guests.csv gets the single error
        // message.
        if (file is null || file.Length == 0 || file.Length > 2_097_152
            || !file.FileName.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase))
            return BadRequest(new { errors = new[] { "Use an Excel (.xlsx) file under 2 MB." } });

        // The upload is copied into memory so the service gets a seekable stream, and the copy is
        // disposed when the action returns.
        await using var copy = new MemoryStream();
        await file.CopyToAsync(copy, cancellationToken);
        // CopyToAsync leaves the position at the end, so without this rewind the service would
        // read nothing.
        copy.Position = 0;
        // commit defaults to false and sendTickets to true; both pass straight to the service.
        return Respond(await _events.ImportGuestsAsync(
            CurrentOrganizationId, id, copy, commit, sendTickets, cancellationToken));
    }

    [HttpPost("{id:guid}/registrations/{registrationId:guid}/cancel")]
    [HasPermission("assess.author")]
    public async Task<IActionResult> CancelRegistration(Guid id, Guid registrationId, CancellationToken cancellationToken)
    {
        var result = await _events.CancelRegistrationAsync(CurrentOrganizationId, id, registrationId, cancellationToken);
        return result.Succeeded ? NoContent() : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("{id:guid}/registrations/{registrationId:guid}/promote")]
    [HasPermission("assess.author")]
    public async Task<IActionResult> Promote(Guid id, Guid registrationId, CancellationToken cancellationToken)
        => Respond(await _events.PromoteAsync(CurrentOrganizationId, id, registrationId, cancellationToken));

    [HttpPost("{id:guid}/registrations/{registrationId:guid}/resend")]
    [HasPermission("assess.author")]
    public async Task<IActionResult> Resend(Guid id, Guid registrationId, CancellationToken cancellationToken)
    {
        var result = await _events.ResendTicketAsync(CurrentOrganizationId, id, registrationId, cancellationToken);
        return result.Succeeded ? NoContent() : BadRequest(new { errors = result.Errors });
    }

    /// <summary>
    /// A missing body is replaced by a default AdmitRequest. Admit and undo both pass the current
    /// user id and name to the service.
    /// </summary>
    [HttpPost("{id:guid}/registrations/{registrationId:guid}/admit")]
    public async Task<IActionResult> Admit(Guid id, Guid registrationId, AdmitRequest request, CancellationToken cancellationToken)
        => Respond(await _events.AdmitAsync(CurrentOrganizationId, id, registrationId, request ?? new AdmitRequest(), CurrentUserId, CurrentUserName, cancellationToken));

    [HttpPost("{id:guid}/registrations/{registrationId:guid}/undo")]
    public async Task<IActionResult> Undo(Guid id, Guid registrationId, CancellationToken cancellationToken)
        => Respond(await _events.UndoAdmitAsync(CurrentOrganizationId, id, registrationId, CurrentUserId, CurrentUserName, cancellationToken));

    /// <summary>
    /// Any failure becomes 400 with the errors list; success returns the data, which may be null.
    /// </summary>
    private IActionResult Respond<T>(Result<T?> result)
        => result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
}
